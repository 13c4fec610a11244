/*
 * Keeps a command with an unrecognized opcode so it can still be shown. The opcode and its operand
 * bytes form a hex label, and drawing does nothing.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZUnknownOp : ZDisplayOp
    {
        #region Constructors

        public ZUnknownOp(byte opcode, ZReadContext reader)
        {
            _opcode = opcode;
            // Seven bytes matches the operand length the other decoders here read, such as 3 + 1 +
            // 3 for a geometry mode, so the next opcode is left in place.
            _data = reader.readBytes(7);
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            // For example, opcode 0xe7 followed by zeros gives "unknown e7 00 00 00 00 00 00 00".
            string label = string.Format("unknown {0:x2}", _opcode);
            foreach (byte value in _data)
            {
                label += string.Format(" {0:x2}", value);
            }
            return label;
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            root.Nodes.Add(createLabel());
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
        }

        #endregion

        private byte _opcode;
        private byte[] _data;
    }
}
