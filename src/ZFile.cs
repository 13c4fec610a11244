/*
 * Represents a loaded binary file as a node over a parsed byte unit, exposing its size, its bytes
 * and its range in the parent. It also keeps a map from segment bytes to the files they resolve
 * to, plus a list of labelled byte spans. parseFile creates the file through the project and wires
 * up its unit and project. scanForScenes then inspects the leading bytes and hands scene files to
 * the map parser. Readers resolve segmented addresses through findSegment, and parsers record
 * their results as spans that findSpanOfType searches later.
 */
using System;
using System.Collections.Generic;
using ZViewer.ui;

namespace ZViewer
{
    public class ZFile : ZNode, ICustomLabel, IZHasName
    {
        public string getLabel()
        {
            return _name;
        }

        [UIProperty]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [UIProperty]
        public HexInt32 start
        {
            // start, end, size and the indexer all read parsedUnit, so they need it set first, as
            // parseFile does.
            get { return new HexInt32(parsedUnit.rangeInParent.start); }
        }

        [UIProperty]
        public HexInt32 end
        {
            get { return new HexInt32(parsedUnit.rangeInParent.end); }
        }

        public ZProject project
        {
            get { return _project; }
        }

        public int size
        {
            get { return parsedUnit.size; }
        }

        public byte this[int index]
        {
            get { return parsedUnit[index]; }
        }

        protected override string createLabel()
        {
            return name;
        }

        public ZFile findSegment(byte segmentId)
        {
            ZFile file;
            // An unmapped segment gives null rather than throwing, and callers such as
            // readIndirectCursor pass that null on.
            if (_segments.TryGetValue(segmentId, out file))
            {
                return file;
            }
            else
            {
                return null;
            }
        }

        public void addSegmentMapping(byte segmentId, ZFile file)
        {
            // Mapping a segment again to the same file is accepted and does nothing. Mapping it to
            // a different file throws, so once a segment is set it keeps resolving to one file.
            if (_segments.ContainsKey(segmentId))
            {
                if (_segments[segmentId] != file)
                {
                    throw new Exception("Attempt to re-map segment previously mapped...");
                }
            }
            else
            {
                _segments[segmentId] = file;
            }
        }

        public static ZFile parseFile(ZProject project, ZBuffer buffer)
        {
            ZParsedUnit unit = new ZParsedUnit(buffer, "file");
            ZFile file = project.create<ZFile>();
            file.parsedUnit = unit;
            file._project = project;
            return file;
        }

        public static void scanForScenes(ZProject project, ZFile file)
        {
            // The first test matches what the comment calls an obj file: either the tag is at byte
            // 0, or the file starts with 0x18 and three zero bytes and the tag is at byte 8. Byte
            // 8 is read only when that prefix matches.
            if (file[0] == 0x16 && file[1] < 15 && file[2] == 0 && file[3] == 0
                || file[0] == 0x18 && file[1] == 0x00 && file[2] == 0x00 && file[3] == 0x00 && file[8] == 0x16)
            {
                // obj file, don't try to parse it, don't need to.
                return;
            }

            // The same two layouts with 0x15 in place of 0x16 are parsed as scene files. Any other
            // header is left alone.
            if (file[0] == 0x15 && file[1] < 15 && file[2] == 0 && file[3] == 0
                || file[0] == 0x18 && file[1] == 0x00 && file[2] == 0x00 && file[3] == 0x00 && file[8] == 0x15)
            {
                ZMapBase.parseSceneFile(project, file);
            }
        }

        public void addSpan(ZFileSpan span)
        {
            _spans.Add(span);
        }

        public void addSpan(int start, int end, object content)
        {
            _spans.Add(new ZFileSpan
            {
                start = start,
                end = end,
                content = content
            });
        }

        /// <summary>
        /// Returns the first span, in insertion order, whose content is a T, or null if there is
        /// none.
        /// </summary>
        public T findSpanOfType<T>() where T : class
        {
            foreach(ZFileSpan span in spans)
            {
                if (span.content is T)
                {
                    return (T)span.content;
                }
            }

            return null;
        }

        [UIChildContent("spans")]
        public IEnumerable<ZFileSpan> spans
        {
            get { return _spans; }
        }

        // --

        protected string _name;
        private ZProject _project;
        private Dictionary<byte, ZFile> _segments = new Dictionary<byte, ZFile>();
        private List<ZFileSpan> _spans = new List<ZFileSpan>();
    }

    public struct ZFileSpan : ICustomLabel, IComparable<ZFileSpan>
    {
        public int start;
        public int end;
        public object content;

        public string getLabel()
        {
            // Both bounds are printed as eight hex digits; for example, start 16 and end 32 give
            // 00000010-00000020 followed by the content's label.
            return string.Format("{0:x8}-{1:x8} : {2}", start, end, UILabel.getUILabel(content));
        }

        public int CompareTo(ZFileSpan other)
        {
            // Spans sort by start, then by end, so 10-20 comes before 10-30 and both come before
            // 11-12.
            if (start != other.start)
            {
                return start - other.start;
            }
            if (end != other.end)
            {
                return end - other.end;
            }
            return 0;
        }
    }
}
