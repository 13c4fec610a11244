/*
 * Marks the end of a display list. It reads no operands, shows as "end" in labels and the dump
 * tree, and drawing it changes nothing.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZEndOp : ZDisplayOp
    {
        #region IZNode

        protected override string createLabel()
        {
            return "end";
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            root.Nodes.Add("end");
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
        }

        #endregion
    }
}
