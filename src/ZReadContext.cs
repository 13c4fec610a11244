/*
 * A forward-reading position over one file's bytes, used by parsers. Multi-byte values are read
 * big-endian one byte at a time through readByte, and every read advances the current offset.
 * Indirect reads take a segment byte and a 24-bit offset, resolve the segment through the file's
 * segment map, and ask the project for parsed content at that address. read<T> creates an item and
 * lets it parse itself from this context, so nested parsers share one position.
 */
using System;

namespace ZViewer
{
    public class ZReadContext
    {
        internal ZReadContext(ZProject project, ZFile file, int offset)
        {
            _project = project;
            _file = file;
            _start = offset;
            _current = offset;
            // The end is the whole file size, not a bound set by the caller, so atEnd turns true
            // only once reading passes the file's last byte.
            _end = file.size;
        }


        public ZReadContext(ZCursor cursor)
            : this(cursor.project, cursor.file, cursor.offset)
        { }


        public int currentOffset
        {
            get { return _current; }
        }

        public ZFile file
        {
            get { return _file; }
        }

        public ZProject project
        {
            get { return _project; }
        }

        public ZCursor sameFileOffset(int offset)
        {
            return new ZCursor(_project, _file, 0x99, offset);
        }

        public T readIndirectOptional<T>() where T : class, IZContent, new()
        {
            ZCursor address = readIndirectCursor();
            // A null address gives null instead of content; readIndirect turns that into an
            // exception for references that must exist.
            if (address.isNull)
            {
                return null;
            }
            else
            {
                return _project.getContent<T>(address);
            }
        }

        public T readIndirectOptional<T, A1>(A1 arg1) where T : class, IZContent<A1>, new()
        {
            ZCursor address = readIndirectCursor();
            if (address.isNull)
            {
                return null;
            }
            else
            {
                return _project.getContent<T, A1>(address, arg1);
            }
        }

        public T readIndirect<T>() where T : class, IZContent, new()
        {
            T result = readIndirectOptional<T>();
            if (result == null)
            {
                throw new Exception("Indirect reference didn't have a referrant");
            }
            return result;
        }

        public ZList<T> readIndirectList<T>(int count)
                    where T : IZContent, new()
        {
            // A missing list becomes a new empty ZList, so callers can enumerate the result
            // without checking for null.
            ZContentList<T> list = readIndirectOptional<ZContentList<T>, int>(count);
            if (list == null)
            {
                return new ZList<T>();
            }
            return list.items;
        }

        public T read<T>() where T : IZContent, new()
        {
#pragma warning disable 219
            T t = default(T);
            // For a value-type T, the default is non-null and is used as is; for a reference type
            // it is null, so a new instance is created.
            T item = (t != null) ? t : new T();
#pragma warning restore 219

            item.parse(this);

            return item;
        }

        public ZCursor readIndirectCursor()
        {
            // Four bytes form the address. For example, 02 00 12 34 gives segment 2 and offset
            // 0x1234, and the file is null when segment 2 is unmapped.
            byte segment = readByte();
            uint offset = readUInt24();
            ZCursor cursor;
            cursor.project = _project;
            cursor.file = _file.findSegment(segment);
            cursor.segment = segment;
            cursor.offset = (int)offset;
            return cursor;
        }

        public bool atEnd()
        {
            return _current >= _end;
        }

        public byte peekByte()
        {
            return _file[_current];
        }

        public byte readByte()
        {
            return _file[_current++];
        }

        public void skipBytes(int count)
        {
            _current += count;
        }

        public void expectByte(byte expected)
        {
            byte b = readByte();
            if (b != expected)
            {
                // A mismatch is only written to the console and reading goes on, so the byte is
                // consumed either way.
                Console.WriteLine("Expected {0} got {1}", expected, b);
            }
        }

        public void expectBytes(byte expected, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                expectByte(expected);
            }
        }

        public ushort readUInt16()
        {
            ushort msw = readByte();
            ushort lsw = readByte();
            // The first byte is the high one, so bytes 12 34 give 0x1234.
            return (ushort)((msw << 8) | lsw);
        }

        public short readSInt16()
        {
            // The cast reinterprets the bits, so bytes FF FE give -2.
            return (short)readUInt16();
        }

        public uint readUInt24()
        {
            uint b1 = readByte();
            uint b2 = readByte();
            uint b3 = readByte();
            return (b1 << 16) | (b2 << 8) | b3;
        }

        public uint readUInt32()
        {
            uint b1 = readByte();
            uint b2 = readByte();
            uint b3 = readByte();
            uint b4 = readByte();
            return (b1 << 24) | (b2 << 16) | (b3 << 8) | b4;
        }

        public byte[] readBytes(int count)
        {
            byte[] b = new byte[count];
            for (int i = 0; i < count; ++i)
            {
                b[i] = readByte();
            }
            return b;
        }

        // ---

        private ZProject _project;
        private ZFile _file;
        private int _start;
        private int _end;
        private int _current;
    }
}
