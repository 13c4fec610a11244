/*
 * Stands for a command that carries only a name. The name serves as its label and dump entry, and
 * drawing it has no effect, so the command stays visible in the tree without changing state.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZSimpleOp : ZDisplayOp
    {
        #region Constructors

        public ZSimpleOp(string name)
            : base()
        {
            _name = name;
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return _name;
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            root.Nodes.Add(string.Format(_name));
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
        }

        #endregion

        string _name;
    }
}
