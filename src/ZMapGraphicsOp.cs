/*
 * Parses a map operation that points at a graphics block, and draws that block. The constructor
 * checks the op's leading bytes and keeps only a cursor, so Graphics is parsed only when it is
 * first drawn or displayed. Graphics reads a type and a count, then either a list of entries (type
 * 2) or a single entry. Each entry collects up to two optional display lists and draws them in
 * order.
 */
using System;
using System.Collections.Generic;

namespace ZViewer
{
    [ui.UILabel("graphics")]
    public class ZMapGraphicsOp : ZMapOp, IZDrawable
    {
        public ZMapGraphicsOp(ZReadContext reader)
        {
            // The op's expected leading bytes are checked before the indirect pointer is read.
            reader.expectByte(0xA);
            reader.expectBytes(0, 3);
            var graphicsCursor = reader.readIndirectCursor();
            // The delegate captures the cursor, so the graphics block is parsed the first time
            // graphics or draw forces it.
            _graphics = Lazy.lazy(delegate() { return reader.project.getContent<Graphics>(graphicsCursor); });
        }

        [ui.UIContent]
        public Graphics graphics { get { return _graphics.forced; } }

        public void draw(ZDrawContext context)
        {
            _graphics.forced.draw(context);
        }

        private void parsePossibleDL(ZReadContext reader)
        {
            var displayList = reader.readIndirectOptional<ZDisplayList>();
            if (displayList != null)
                _displayLists.Add(displayList);
        }

        public class Graphics : IZContent
        {
            public void parse(ZReadContext reader)
            {
                byte type = reader.readByte();
                byte count = reader.readByte();
                reader.expectBytes(0, 2);

                // Type 2 points to count grouped entries; any other type points to a single entry,
                // and count is not used.
                if (type == 2 )
                {
                    var entryGroups = reader.readIndirectList<EntryA>(count);
                    foreach (var entryA in entryGroups) _entries.Add(entryA);
                }
                else
                {
                    _entries.Add(reader.readIndirect<EntryB>());
                }

                reader.readIndirect<ZMarker>();
            }

            public void draw(ZDrawContext context)
            {
                foreach (Entry entry in _entries)
                {
                    entry.draw(context);
                }
            }

            public class Entry
            {
                /// <summary>
                /// A null pointer yields no display list, so an entry may hold zero, one or two of
                /// them.
                /// </summary>
                protected void parsePossibleDL(ZReadContext reader)
                {
                    var displayList = reader.readIndirectOptional<ZDisplayList>();
                    if (displayList != null)
                        _displayLists.Add(displayList);
                }

                public void draw(ZDrawContext context)
                {
                    foreach (var displayList in _displayLists)
                        displayList.draw(context);
                }

                [ui.UIContentList]
                public IEnumerable<ZDisplayList> displayLists { get { return _displayLists; } }

                private ZList<ZDisplayList> _displayLists = new ZList<ZDisplayList>();
            }

            private class EntryA : Entry, IZContent
            {
                public void parse(ZReadContext reader)
                {
                    // EntryA skips 8 bytes before its two display-list pointers, while EntryB has
                    // only the pointers.
                    reader.readBytes(8);
                    parsePossibleDL(reader);
                    parsePossibleDL(reader);
                }
            }

            private class EntryB : Entry, IZContent
            {
                public void parse(ZReadContext reader)
                {
                    parsePossibleDL(reader);
                    parsePossibleDL(reader);
                }
            }

            [ui.UIContentList]
            public IEnumerable<Entry> entries { get { return _entries; } }
            private ZList<Entry> _entries = new ZList<Entry>();
        }

        ILazy<Graphics> _graphics;

        private List<ZDisplayList> _displayLists = new List<ZDisplayList>();
    }
}
