/*
 * Decodes a tile-size command. On draw it is stored in ZDrawState.setTileSizes at its tile index,
 * where loadTexture takes width and height as max minus min plus one.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZSetTileSizeOp : ZDisplayOp
    {
        #region Constructors

        public ZSetTileSizeOp(ZReadContext reader)
        {
            uint word1 = reader.readUInt24();
            // Coordinates are 12-bit fields divided by 4. A min of 0 and a max of 0x07c give 0 and
            // 31, so the tile is 32 texels wide.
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
            return "set.tile.size";
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            state.setTileSizes[_options.tileIdx] = _options;
        }

        #endregion

        private ZSetTileSizeOptions _options;
    }
}
