/*
 * Represents a display-list command that runs another display list. The constructor checks three
 * zero bytes and reads an optional indirect reference to the callee, and both dumping and drawing
 * forward to that callee. Because draw passes the same ZDrawState through, any state the callee
 * changes stays in effect for the commands after the call.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    class ZCallOp : ZDisplayOp
    {
        #region Constructors

        public ZCallOp(ZReadContext reader)
        {
            reader.expectBytes(0, 3);
            _callee = reader.readIndirectOptional<ZDisplayList>();
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return "call";
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            TreeNode node = new TreeNode("call");
            root.Nodes.Add(node);
            // With no callee, the "call" node stays empty and drawing does nothing.
            if (_callee != null)
            {
                _callee.dump(node);
            }
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            if (_callee != null)
            {
                _callee.draw(state);
            }
        }

        #endregion

        private ZDisplayList _callee;
    }
}
