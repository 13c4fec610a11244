/*
 * Decodes a vertex-load command and its indirect vertex list. On draw it writes those vertices
 * into ZDrawState.vertices so later triangle commands can index them, creating the list on first
 * use and padding it with default vertices up to the end index.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZLoadVerticesOp : ZDisplayOp
    {
        #region Constructors

        public ZLoadVerticesOp(ZReadContext reader)
        {
            uint word = reader.readUInt24();
            // The low 12 bits, halved, give the end index, and bits 12 to 23 give the count. A
            // word of 0x010020 gives a count of 16 and an end of 16.
            _vertexEnd = (word & 0xfff) / 2;
            _vertexCount = (word & 0xfff000) >> 12;

            _vertices = reader.readIndirectList<ZVertex>((int) _vertexCount);
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return string.Format("load.vertices count:{0} end:{1}",
                _vertexCount, _vertexEnd);
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            TreeNode node = new TreeNode("load.vertices");
            root.Nodes.Add(node);
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            if (state.vertices == null)
            {
                state.vertices = new List<ZVertex>();
            }
            while (state.vertices.Count < _vertexEnd)
            {
                state.vertices.Add(new ZVertex());
            }

            // Vertices fill the slots just below the end index, so with end 16 and 16 vertices
            // they land in slots 0 to 15. Slots outside that range keep what earlier loads put
            // there.
            int firstVert = (int) _vertexEnd - this._vertices.Count;
            for (int i = 0; i < this._vertices.Count; i++)
            {
                state.vertices[firstVert + i] = _vertices[i];
            }
        }

        #endregion

        private uint _vertexEnd;
        private uint _vertexCount;
        private List<ZVertex> _vertices = new List<ZVertex>();
    }
}
