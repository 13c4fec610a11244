/*
 * Decodes a palette-load command into a tile-size record. On draw it has ZDrawState build the
 * palette from the current image data.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZLoadTexturePaletteOp : ZDisplayOp
    {
        #region Constructors

        public ZLoadTexturePaletteOp(ZReadContext reader)
        {
            uint word1 = reader.readUInt24();
            // Each coordinate is a 12-bit field divided by 4. A second word of 0x03c000 gives maxS
            // 60 / 4 = 15, so with minS 0 the palette has 16 entries.
            _options.minS = ((word1 >> 12) & 0xfff) / 4;
            _options.minT = (word1 & 0xfff) / 4;

            _options.tileIdx = reader.readByte();

            uint word2 = reader.readUInt24();
            _options.maxS = ((word2 >> 12) & 0xfff) / 4;
            _options.maxT = (word2 & 0xfff) / 4;

        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return "load.texture.palette";
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            state.loadTexturePalette(_options);
        }

        #endregion

        private ZSetTileSizeOptions _options;
    }
}
