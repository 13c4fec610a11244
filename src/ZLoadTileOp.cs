/*
 * Decodes a tile-load command's coordinates and tile index. On draw it hands them to
 * ZDrawState.loadTile, which copies the current image options into that tile's tmem slot.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZLoadTileOp : ZDisplayOp
    {
        #region Constructors

        public ZLoadTileOp(ZReadContext reader)
        {
            uint word1 = reader.readUInt24();
            // Coordinates are 12-bit fields divided by 4, so 0x07c becomes 31. loadTile uses only
            // tileIdx from these options.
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
            return "load.tile";
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            string label = "load.tile";
            root.Nodes.Add(label);
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            state.loadTile(_options);
        }

        #endregion

        private ZTileOptions _options;
    }
}
