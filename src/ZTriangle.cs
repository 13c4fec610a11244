/*
 * Holds one triangle as three vertex indices read from consecutive bytes. ZDrawTrianglesOp adds it
 * as a child node and uses the indices to look up ZDrawState.vertices.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZTriangle : ZNode
    {
        #region IZNode

        protected override string createLabel()
        {
            return string.Format("{0} {1} {2}", i0, i1, i2);
        }

        #endregion

        #region Constructors

        public ZTriangle(ZReadContext reader)
        {
            // Each byte is halved, so 0x0a becomes index 5.
            i0 = reader.readByte() / 2;
            i1 = reader.readByte() / 2;
            i2 = reader.readByte() / 2;
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            root.Nodes.Add(string.Format("{0} {1} {2}", i0, i1, i2));
        }

        #endregion

        public int i0;
        public int i1;
        public int i2;
    }
}
