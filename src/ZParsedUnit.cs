/*
 * Wraps a buffer as a named parsed unit that is its own owner, so sub-buffers taken from it report
 * this unit. A unit created over a buffer that already has an owner registers itself as a child of
 * that owner, kept sorted by its range there. dumpInfo writes a hex dump of the buffer in which
 * each child's range and name appear in place of the bytes it covers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZViewer
{
    public class ZParsedUnit : ZBuffer
    {
        private ZBuffer _buffer;
        private string _name;
        private ZRange _rangeInParent;

        public ZParsedUnit(ZBuffer buffer, string name)
        {
            _buffer = buffer;
            _name = name;

            // The range is taken from the wrapped buffer, so it locates this unit in its parent's
            // coordinates.
            _rangeInParent = _buffer.rangeInOwner;
            if (buffer.owner != null)
                _buffer.owner.addChild(this);
        }

        public override ZBuffer getSubBuffer(int start, int end)
        {
            return new ZSubBuffer(this, start, end);
        }

        public override ZParsedUnit owner { get { return this; } }
        public override ZRange rangeInOwner { get { return new ZRange(0, this.size); } }
        public override int size { get { return _buffer.size; } }

        public override byte this[int index] { get { return _buffer[index]; } }

        public ZBuffer getBuffer() { return _buffer; }

        public ZRange rangeInParent { get { return _rangeInParent; } }

        public void dumpShortInfo(TextWriter writer)
        {
            writer.Write("{0}", _name);
        }

        /// <summary>
        /// Writes the bytes from start up to end as hex, with an extra space every 4 bytes and a
        /// new offset-prefixed line every 16. For example, 20 bytes from 0x100 give a full line at
        /// 00000100 and 4 bytes on a line at 00000110. Empty or reversed ranges write nothing.
        /// </summary>
        void dumpRange(TextWriter writer, int start, int end)
        {
            if (start >= end)
                return;

            var reader = new ZReader(_buffer, start);
            writer.Write("{0:x8}:  ", start);
            int count = 0;
            int toRead = end - start;
            while(true)
            {
                byte b = reader.readByte();
                writer.Write("{0:x2} ", b);
                count++;
                if (count == toRead)
                    return;
                if (count % 4 == 0)
                    writer.Write(" ");
                if (count % 16 == 0)
                {
                    writer.WriteLine("");
                    writer.Write("{0:x8}:  ", start+count);
                }
            }

        }

        public void dumpInfo(TextWriter writer)
        {
            int start = 0;
            int size = _buffer.size;

            // Children are visited in start order, and start only moves forward, so bytes already
            // covered by an earlier or enclosing child are not dumped again.
            foreach (var child in _children)
            {
                int childStart = child.rangeInParent.start;
                int childEnd = child.rangeInParent.end;
                dumpRange(writer, start, childStart);
                
                writer.WriteLine();
                writer.WriteLine("{0:x8}-{1:x8}:", childStart, childEnd);
                child.dumpShortInfo(writer);
                writer.WriteLine("");
                start = Math.Max(start, childEnd);
            }

            dumpRange(writer, start, size);
        }

        /// <summary>
        /// Keeps children ordered by start and then by end. A child whose range equals an existing
        /// one goes before it; any other child goes at the insertion point the binary search
        /// returns.
        /// </summary>
        private void addChild(ZParsedUnit child)
        {
            int index = _children.BinarySearch(child, _gRangeCompare);
            if( index >= 0 )
            {
                _children.Insert(index, child);
                return;
            }
            _children.Insert(~index, child);
        }
        private class RangeCompare : IComparer<ZParsedUnit>
        {
            public int Compare(ZParsedUnit x, ZParsedUnit y)
            {
                var xRange = x.rangeInParent;
                var yRange = y.rangeInParent;
                // Ties on start are broken by end, so a shorter range sorts before a longer one
                // that begins at the same offset.
                if (xRange.start != yRange.start)
                    return xRange.start - yRange.start;
                return xRange.end - yRange.end;
            }
        }

        List<ZParsedUnit> _children = new List<ZParsedUnit>();
        ZParsedUnit.RangeCompare _gRangeCompare = new RangeCompare();
    }
}
