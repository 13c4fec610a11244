/*
 * Holds one vertex record parsed from sixteen bytes: six signed 16-bit values followed by four
 * bytes, exposed read-only to the UI through properties. In drawing, x, y and z give the position,
 * u and v give the texture coordinates that ZDrawState's texture scale multiplies, and a, b and c
 * give the direction used for shading.
 */
#region Using Directives


using ZViewer.ui;

#endregion

namespace ZViewer
{
    public struct ZVertex : IZContent
    {
        #region Properties

        [UIProperty]
        public short x
        {
            get { return _x; }
        }

        [UIProperty]
        public short y
        {
            get { return _y; }
        }

        [UIProperty]
        public short z
        {
            get { return _z; }
        }

        [UIProperty]
        public short w
        {
            get { return _w; }
        }

        [UIProperty]
        public short u
        {
            get { return _u; }
        }

        [UIProperty]
        public short v
        {
            get { return _v; }
        }

        [UIProperty]
        public byte a
        {
            get { return _a; }
        }

        [UIProperty]
        public byte b
        {
            get { return _b; }
        }

        [UIProperty]
        public byte c
        {
            get { return _c; }
        }

        [UIProperty]
        public byte d
        {
            get { return _d; }
        }

        #endregion

        #region IZContent

        public void parse(ZReadContext reader)
        {
            // Field order follows the data: 6 × 2 bytes, then 4 × 1 byte, 16 bytes in all.
            // ZDrawTrianglesOp reads neither w nor d.
            _x = reader.readSInt16();
            _y = reader.readSInt16();
            _z = reader.readSInt16();
            _w = reader.readSInt16();
            _u = reader.readSInt16();
            _v = reader.readSInt16();
            _a = reader.readByte();
            _b = reader.readByte();
            _c = reader.readByte();
            _d = reader.readByte();
        }

        #endregion

        /// <summary>
        /// The fields are public, so they can be written directly despite the getter-only
        /// properties.
        /// </summary>
        public short _x;
        public short _y;
        public short _z;
        public short _w;
        public short _u;
        public short _v;
        public byte _a;
        public byte _b;
        public byte _c;
        public byte _d;
    }
}
