/*
 * Decodes a vertex-culling command into a first and a last vertex index for its label and dump
 * entry; drawing does nothing with them.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZCullVerticesOp : ZDisplayOp
    {
        #region Constructors

        public ZCullVerticesOp(ZReadContext reader)
        {
            reader.expectByte(0);
            // Raw values are halved into vertex indices, so a raw 0x0010 becomes 8. The zero bytes
            // around them are checked rather than kept.
            _first = reader.readUInt16() / 2;
            reader.expectBytes(0, 2);
            _last = reader.readUInt16() / 2;
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return string.Format("cull.vertices {0} {1}", _first, _last);
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            root.Nodes.Add(string.Format("cull.vertices {0} {1}", _first, _last));
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
        }

        #endregion

        private int _first;
        private int _last;
    }
}
