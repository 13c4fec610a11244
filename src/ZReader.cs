/*
 * Reads big-endian integers and raw bytes in order from a ZBuffer. A position advances from a
 * start offset toward an exclusive limit. The read methods do not check the limit; callers check
 * atEnd themselves.
 */
using System;

namespace ZViewer
{
    internal abstract class ZReaderState
    {
    }

    public class ZReader
    {
        ZBuffer _buffer;
        int _current;
        int _limit;

        public ZReader(ZBuffer buffer, int current, int limit)
        {
            _buffer = buffer;
            _current = current;
            _limit = limit;
        }

        public ZReader(ZBuffer buffer, int current)
            : this(buffer, current, buffer.size)
        {}

        public ZReader(ZBuffer buffer)
            : this(buffer, 0, buffer.size)
        {}

        public ZBuffer getBuffer()
        {
            // Returns only the unread part, from the current position up to the limit.
            return _buffer.getSubBuffer(_current, _limit);
        }

        public int getMarker() { return _current; }

        public bool atEnd() { return _current >= _limit; }

        public byte peekByte() { return _buffer[_current]; }

        public byte readByte() { return _buffer[_current++]; }

        /// <summary>
        /// A mismatch is only logged to the console. The byte is still consumed and parsing carries
        /// on.
        /// </summary>
        public void expectByte(byte expected)
        {
            var actual = readByte();
            if (actual != expected)
                Console.WriteLine("Expected {0} got {1}", expected, actual);
        }

        public void expectBytes(byte expected, int count)
        {
            for (int i = 0; i < count; i++)
                this.expectByte(expected);
        }

        public ushort readUInt16()
        {
            ushort top = this.readByte();
            ushort bottom = this.readByte();
            // Example: bytes 0x12 then 0x34 give 0x1234.
            return (ushort)((top << 8) | bottom);
        }

        /// <summary>
        /// Reinterprets the 16 bits as signed, e.g. 0xFFFE becomes -2.
        /// </summary>
        public short readSInt16() { return (short)this.readUInt16(); }

        public uint readUInt24()
        {
            uint top = this.readByte();
            uint middle = this.readByte();
            uint bottom = this.readByte();
            // Example: bytes 0x01 0x02 0x03 give 0x010203.
            return (top << 16) | (middle << 8) | (bottom);
        }

        public uint readUInt32()
        {
            uint top1 = this.readByte();
            uint top2 = this.readByte();
            uint bottom1 = this.readByte();
            uint bottom2 = this.readByte();
            return (top1 << 24) | (top2 << 16) | (bottom1 << 8) | (bottom2);
        }

        public byte[] readBytes(int count)
        {
            var arr = new byte[count];
            for (int i = 0; i < count; i++)
                arr[i] = this.readByte();
            return arr;
        }
    }
}
