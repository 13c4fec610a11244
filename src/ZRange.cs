/*
 * A start/end pair of offsets, with helpers to shift the pair or take a part of it.
 */
namespace ZViewer
{
    public struct ZRange
    {
        public ZRange(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        public ZRange(uint start, uint end) :
            this((int)start, (int)end)
        {
        }

        public ZRange getSubRange(int rangeStart, int rangeEnd)
        {
            // Both bounds are measured from this range's start and its end is ignored; for a range
            // starting at 0x100, getSubRange(4, 8) gives 0x104-0x108.
            return new ZRange(start + rangeStart, start + rangeEnd);
        }

        public ZRange offsetTo(int offset)
        {
            return new ZRange(start + offset, end + offset);
        }

        public override string ToString()
        {
            return string.Format("{0:x8}-{1:x8}", start, end);
        }

        public int start;
        public int end;
    }
}
