/*
 * Gathers a run of consecutive triangle commands into one node and draws them as a single GL
 * triangle batch. The constructor keeps reading while the next opcode byte is 0x05 or 0x06, adding
 * each triangle as a child node. On draw it flushes the state, then emits the indexed vertices
 * from ZDrawState.vertices with a fixed directional shade and scaled texture coordinates.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using System.Windows.Forms;

using Tao.OpenGl;

#endregion

namespace ZViewer
{
    internal class ZDrawTrianglesOp : ZDisplayOp
    {
        #region Constructors

        public ZDrawTrianglesOp(byte opcode, ZReadContext reader)
        {
            byte op = opcode;
            while (true)
            {
                addTriangle(new ZTriangle(reader));
                // Opcode 0x06 holds two triangles split by a zero byte (3 + 1 + 3 bytes). Any
                // other opcode holds one triangle and four zero bytes (3 + 4). Both forms span
                // seven bytes after the opcode.
                if (op == 0x06)
                {
                    reader.expectByte(0);
                    addTriangle(new ZTriangle(reader));
                }
                else
                {
                    reader.expectBytes(0, 4);
                }
                // The byte is only peeked, so a command of another kind is left for the caller to
                // read.
                byte next = reader.peekByte();
                if (next != 0x05 && next != 0x06)
                {
                    break;
                }
                op = reader.readByte();
            }
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return "draw.triangles";
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            TreeNode node = new TreeNode("draw.triangles");
            root.Nodes.Add(node);
            foreach (ZTriangle tri in _triangles)
            {
                tri.dump(node);
            }
        }

        #endregion

        #region IZDrawable

        private void drawVert(ZDrawState state, ZVertex vert)
        {
            // Bytes a, b and c are mapped from 0..255 to -1..1 and dotted with the unit vector
            // (1,1,1). Negative results clamp to 0, and the shade is lifted into 0.25 and up. For
            // a = 255 and b = c = 128, the dot is about 0.58, which gives a shade of about 0.69.
            float normX = (vert.a) / 255.0f;
            float normY = (vert.b) / 255.0f;
            float normZ = (vert.c) / 255.0f;
            normX = normX * 2 - 1;
            normY = normY * 2 - 1;
            normZ = normZ * 2 - 1;
            float lightDirX = 1;
            float lightDirY = 1;
            float lightDirZ = 1;
            float lightLength = (float) Math.Sqrt(lightDirX * lightDirX +
                lightDirY * lightDirY + lightDirZ * lightDirZ);
            lightDirX /= lightLength;
            lightDirY /= lightLength;
            lightDirZ /= lightLength;
            float light = normX * lightDirX +
                normY * lightDirY + normZ * lightDirZ;
            if (light < 0.0f)
            {
                light = 0.0f;
            }
            light = light * 0.75f + 0.25f;
            Gl.glColor4f(light, light, light, 1);
            Gl.glTexCoord2f(vert.u * state.textureScaleS,
                vert.v * state.textureScaleT);
            Gl.glVertex3f(vert.x, vert.y, vert.z);
        }

        public override void draw(ZDrawState state)
        {
            // Flushing first applies texture and depth state, which cannot change inside
            // glBegin/glEnd.
            state.flush();

            Gl.glBegin(Gl.GL_TRIANGLES);

            foreach(ZTriangle tri in _triangles)
            {
                // The indices refer to slots filled by earlier vertex loads.
                drawVert(state, state.vertices[tri.i0]);
                drawVert(state, state.vertices[tri.i1]);
                drawVert(state, state.vertices[tri.i2]);
            }

            Gl.glEnd();

            state.checkGL();
        }

        #endregion

        private void addTriangle(ZTriangle triangle)
        {
            _triangles.Add(triangle);
            addChild(triangle);
        }

        private List<ZTriangle> _triangles = new List<ZTriangle>();
    }
}
