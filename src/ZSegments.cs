/*
 * Resolves segmented references over byte buffers. ZSegments holds up to 256 segment buffers. It
 * turns a four-byte reference (one segment byte, then a 24-bit offset) into a reader or buffer at
 * that offset, and returns null for an unmapped segment. ZBuffer is a sized, indexable view. Its
 * sub-buffers take start and end positions relative to the current view and add the view's own
 * start, so nested views still index the same storage. ZPhysicalBuffer holds the byte array, read
 * from a file or shared. ZSubBuffer wraps another buffer and reports its owner and range through
 * it.
 */
using System.IO;

namespace ZViewer
{
    public class ZSegments
    {
        ZModule _module;
        /// <summary>
        /// Indexed directly by the segment byte, so any value from 0 to 255 has a slot.
        /// </summary>
        ZBuffer[] _segments = new ZBuffer[256];

        public ZSegments(ZModule module)
        {
            _module = module;
        }

        public ZModule module { get { return _module; } }

        /// <summary>
        /// Returns a new table with one slot replaced and leaves this one unchanged. Only the
        /// references are copied, so both tables share the same buffers.
        /// </summary>
        public ZSegments withSegment(int index, ZBuffer buffer)
        {
            var copy = new ZSegments(_module);
            for (int i=0; i<copy._segments.Length; i++)
                copy._segments[i] = _segments[i];
            copy._segments[index] = buffer;
            return copy;
        }

        public ZReader getSegmentReader(ZReader reader)
        {
            // Example: reference bytes 06 00 12 34 give segment 6 and offset 0x1234.
            var segment = reader.readByte();
            var offset = reader.readUInt24();
            return getSegmentReader(segment, offset);
        }

        public ZReader getSegmentReader(int segment, uint offset)
        {
            var buffer = _segments[segment];
            if (buffer == null)
                return null;
            // The reader covers the segment from the offset to the segment's end.
            return buffer.getReader((int)offset);
        }

        public ZBuffer getSegmentBuffer(ZReader reader)
        {
            var segment = reader.readByte();
            var offset = reader.readUInt24();
            return getSegmentBuffer(segment, offset);
        }

        public ZBuffer getSegmentBuffer(int segment, uint offset)
        {
            var buffer = _segments[segment];
            if (buffer == null)
                return null;
            return buffer.offsetTo((int)offset);
        }
    }

    public abstract class ZBuffer
    {
        public abstract ZParsedUnit owner { get; }
        public abstract ZRange rangeInOwner { get; }
        public abstract int size { get; }
        public abstract byte this[int index] { get; }

        public abstract ZBuffer getSubBuffer(int start, int end);

        public ZReader getReader() { return new ZReader(this); }
        public ZReader getReader(int offset) { return offsetTo(offset).getReader(); }
        /// <summary>
        /// Gives a view from the offset to the end of this view.
        /// </summary>
        public ZBuffer offsetTo(int offset) { return getSubBuffer(offset, size); }
        public ZBuffer getSubBuffer(ZRange range) { return getSubBuffer(range.start, range.end); }
    }

    public class ZSubBuffer : ZBuffer
    {
        ZBuffer _storage;
        int _start;
        int _end;

        public ZSubBuffer(ZBuffer storage, int start, int end)
        {
            _storage = storage;
            _start = start;
            _end = end;
        }

        public ZSubBuffer(ZBuffer storage)
            : this(storage, 0, storage.size)
        {}

        /// <summary>
        /// The index is shifted by _start. Only the underlying storage bounds it, not _end.
        /// </summary>
        public override byte this[int index] { get { return _storage[_start + index]; } }

        public override ZParsedUnit owner { get { return _storage.owner; } }

        public override ZRange rangeInOwner { get { return _storage.rangeInOwner.getSubRange(_start, _end); } }

        public override int size { get { return _end - _start; } }

        public override ZBuffer getSubBuffer(int start, int end)
        {
            // Example: a view starting at 0x10, asked for (4, 8), gives a view over the same
            // storage at 0x14 to 0x18.
            return new ZSubBuffer(_storage, _start + start, _start + end);
        }
    }

    public class ZPhysicalBuffer : ZBuffer
    {
        byte[] _data;
        int _start;
        int _end;

        public ZPhysicalBuffer(string fileName)
        {
            // Reads the whole file into memory at once. The stream length is cast to int.
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var length = (int)stream.Length;
                var reader = new BinaryReader(stream);
                _data = reader.ReadBytes(length);
                _start = 0;
                _end = length;
            }
        }

        public ZPhysicalBuffer(byte[] data, int start, int end)
        {
            _data = data;
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Has no parsed owner. Its range is its position within the byte array.
        /// </summary>
        public override ZParsedUnit owner { get { return null; } }

        public override ZRange rangeInOwner { get { return new ZRange(_start, _end); } }

        public override byte this[int index] { get { return _data[_start + index]; } }

        public override int size { get { return _end - _start; } }

        public override ZBuffer getSubBuffer(int start, int end)
        {
            return new ZPhysicalBuffer(_data, _start + start, _start + end);
        }

        /// <summary>
        /// Same as getSubBuffer, but typed as ZPhysicalBuffer so callers can reach getData and
        /// getStart.
        /// </summary>
        public ZPhysicalBuffer getSubBufferPhys(int start, int end)
        {
            return new ZPhysicalBuffer(_data, _start + start, _start + end);
        }

        /// <summary>
        /// Returns the whole shared array, not just this view. Add getStart() to map a view index
        /// to an array index.
        /// </summary>
        public byte[] getData() { return _data; }
        public int getStart() { return _start; }
    }
}
