/*
 * Decodes a block-load command, keeping only its tile index. On draw it copies the current image
 * options into the tmem slot named by that tile's descriptor, the same step as
 * ZDrawState.loadTile.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZLoadBlockOp : ZDisplayOp
    {
        #region Constructors

        public ZLoadBlockOp(ZReadContext reader)
        {
            // The 24-bit fields on either side of the tile index are read and dropped.
            reader.readUInt24();
            _tileIdx = reader.readByte();
            reader.readUInt24();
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
            state.tmemImageOptions[state.setTileOptions[_tileIdx].tmem] =
                state.imageOptions;
        }

        #endregion

        private int _tileIdx;
    }
}
