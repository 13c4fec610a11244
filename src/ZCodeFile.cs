/*
 * Parses a relocatable code file whose trailing word gives the distance back from the end of the
 * file to a header of segment sizes and a relocation list. The nested Segments reads that header,
 * registers the code segment as assembly and marks both data segments. The outer parse then walks
 * each relocation, reads the word it points to and rebuilds the address that word holds. It places
 * a marker at the relocation and, when the address falls inside the file, another at its target. A
 * kind 5 entry supplies a high half that stays pending until a kind 6 entry combines it with a low
 * half.
 */
using System;
using System.Collections.Generic;


namespace ZViewer
{
    [ui.UILabel("code file")]
    public class ZCodeFile : IZContent<int, int>, IZHasName
    {
        /// <summary>
        /// The high nibble of kind selects the segment the offset is relative to, and the low
        /// nibble selects how the patched word encodes its address.
        /// </summary>
        struct Relocation
        {
            public byte kind;
            public int offset;
        }

        class Segments : IZContent
        {
            ZAssembly _code;
            private int _codeSegmentSize;
            private int _firstDataSegmentSize;
            private int _secondDataSegmentSize;
            private int _zeroInitializedSegmentSize;

            List<Relocation> _relocations = new List<Relocation>();

            public ZAssembly assembly { get { return _code; } }

            public int codeSegmentOffset { get { return 0; } }
            public int codeSegmentSize { get { return _codeSegmentSize; } }
            public int firstDataSegmentOffset { get { return _codeSegmentSize; } }
            public int firstDataSegmentSize { get { return _firstDataSegmentSize; } }
            public int secondDataSegmentOffset { get { return firstDataSegmentOffset + firstDataSegmentSize; } }
            public int secondDataSegmentSize { get { return _secondDataSegmentSize; } }
            public int zeroInitializedSegmentSize { get { return _zeroInitializedSegmentSize; } }

            public IEnumerable<Relocation> relocations { get { return _relocations; } }

            /// <summary>
            /// Reads four 32-bit segment sizes, then a count and that many entries, each a kind
            /// byte and a 24-bit offset. The code segment starts at offset 0 and each data segment
            /// follows the one before it, so sizes of 0x1000 and 0x200 put the first data segment
            /// at 0x1000 and the second at 0x1200.
            /// </summary>
            public void parse(ZReadContext reader)
            {
                // the file is comprised of 4 major segments
                // the first is intstruction segment
                _codeSegmentSize = (int)reader.readUInt32();
                _firstDataSegmentSize = (int)reader.readUInt32();
                _secondDataSegmentSize= (int)reader.readUInt32();
                _zeroInitializedSegmentSize = (int)reader.readUInt32();

                // The assembly for the code segment is looked up at offset 0 of the same file,
                // with the size taken from the header.
                _code = reader.project.getContent<ZAssembly, int>(reader.sameFileOffset(0), _codeSegmentSize);

                var file = reader.file;
                int dataOffset = _codeSegmentSize;
                ZMarker.create(reader.project, file, dataOffset, "First Data Segment");
                dataOffset += _firstDataSegmentSize;

                ZMarker.create(reader.project, file, dataOffset, "Second Data Segment");

                int listSize = (int)reader.readUInt32();
                for (int i = 0; i < listSize; i++)
                {
                    byte kind = reader.readByte();
                    int offset = (int)reader.readUInt24();
                    _relocations.Add(new Relocation { kind = kind, offset = offset });
                }
            }
        }

        /// <summary>
        /// The cursor starts 4 bytes before the end of the file, where parse reads the offset of
        /// the segment header.
        /// </summary>
        public static ZCodeFile create(ZProject project, ZFile file, int relocationOffset)
        {
            int fileSize = file.size;
            var segmentsCursor = new ZCursor(project, file, 0x99, fileSize - 4);
            var res = project.getContent<ZCodeFile, int, int>(segmentsCursor, fileSize, relocationOffset);
            res.name = file.name;
            return res;
        }

        public void parse(ZReadContext reader, int fileSize, int baseRelocationOffset)
        {
            _fileSize = fileSize;
            _baseRelocationOffset = baseRelocationOffset;

            // The trailing word counts back from the end: with a 0x2000-byte file and a value of
            // 0x30, the header starts at 0x1FD0.
            uint segmentsOffset = reader.readUInt32();
            int segmentsStart = fileSize - (int)segmentsOffset;
            var segmentsCursor = reader.sameFileOffset(segmentsStart);
            _segments = reader.project.getContent<Segments>(segmentsCursor);

            uint delayedPart = UInt32.MaxValue;

            foreach (var relocation in _segments.relocations)
            {
                int relocationOffset = relocation.offset;
                // Adding the start of the segment named by the high nibble turns the entry's
                // offset into a file offset; any other nibble aborts the parse.
                int relocationSegment = relocation.kind & 0xF0;
                switch (relocationSegment)
                {
                    case 0x40: relocationOffset += _segments.codeSegmentOffset; break;
                    case 0x80: relocationOffset += _segments.firstDataSegmentOffset; break;
                    case 0xC0: relocationOffset += _segments.secondDataSegmentOffset; break;

                    default: throw new Exception("unexpected!");
                }

                // The word at the relocation is read through a fresh context on the same file, so
                // the segment reader's position is left untouched.
                uint word = new ZReadContext(null, reader.file, relocationOffset).readUInt32();
                uint relocationBase = 0;

                // For kind 5, the low 16 bits of its word are stored as the high half of an
                // address for the next kind 6 entry, and no marker is made for it.
                if ((relocation.kind & 0xF) == 5)
                {
                    delayedPart = (word & 0xFFFF);
                    continue;
                }

                // Kind 2 uses the whole word as the address. Kind 4 takes the word's low 24 bits
                // times four, so 0x0C001234 gives 0x48D0.
                switch (relocation.kind & 0xF)
                {
                    case 2: relocationBase = word; break;
                    case 4: relocationBase = (0xFFFFFF & word) << 2; break;

                    case 5: throw new Exception("Should never happen!!");
                    // The low half is signed and added. For example, a pending value of 0x8081
                    // and a word ending 0x2000 give 0x80812000, and one ending 0x9000 gives
                    // 0x80809000.
                    case 6: relocationBase = (delayedPart << 16) + (uint)(short)(0xFFFF & word);
                            delayedPart = 0xFFFFFF;
                            break;

                    default: throw new Exception("unexpected");
                }

                ZMarker.create(reader.project, reader.file, relocationOffset, string.Format("relocation to {0:x8}", relocationBase));

                // The address is made file-relative by dropping bit 31, subtracting 0x800000 and
                // then subtracting the caller's base offset. For example, 0x80812000 with a base
                // of 0x10000 gives 0x2000. An address below the base wraps to a large unsigned
                // value and fails the bound check.
                relocationBase &= 0x7FFFFFFF;
                relocationBase -= 0x800000;

                relocationBase -= (uint)baseRelocationOffset;

                if (relocationBase <= fileSize)
                {
                    ZMarker.create(reader.project, reader.file, (int)relocationBase,
                        string.Format("target of relocation at offset {0:x8}", relocationOffset));
                }
            }
        }


        public ZAssembly assembly { get { return _segments.assembly; } }

        private string _name;

        [ui.UIProperty]
        public string name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Size once loaded, which adds the zero-initialized segment that the file itself does not
        /// store.
        /// </summary>
        public int expandedSize { get { return _fileSize + _segments.zeroInitializedSegmentSize; } }

        Segments _segments;
        private int _fileSize;
        private int _baseRelocationOffset;

    }
}
