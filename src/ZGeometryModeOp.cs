/*
 * Decodes a geometry-mode command into an AND mask and an OR mask and applies them to the mode
 * flags in ZDrawState. Drawing first clears each flag whose bit is zero in the AND mask, then sets
 * each flag whose bit is one in the OR mask. A bit that the same command both clears and sets
 * therefore ends up enabled.
 */
#region Using Directives

using System.Collections.Generic;

using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZGeometryModeOp : ZDisplayOp
    {
        #region Constructors

        public ZGeometryModeOp(ZReadContext reader)
        {
            // Both masks are 24-bit values, separated by a required zero byte.
            _andOptions = reader.readUInt24();
            reader.expectByte(0x00);
            _orOptions = reader.readUInt24();
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return string.Format("geometry.mode and:{0:x6} or:{1:x6}",
                _andOptions, _orOptions);
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            TreeNode node = new TreeNode(string.Format(
                "geometry.mode and:{0:x6} or:{1:x6}", _andOptions, _orOptions));
            root.Nodes.Add(node);
        }

        public IEnumerable<int> setBits(int value)
        {
            // Walks all 32 bit positions from lowest to highest; shifting past bit 31 gives 0,
            // which ends the loop.
            for (int bit = 1; bit != 0; bit <<= 1)
            {
                if ((value & bit) != 0)
                {
                    yield return bit;
                }
            }
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            // The AND mask is inverted to find the cleared bits. Since the mask holds only 24
            // bits, the top eight bits of the inverse are always set but match no case. For
            // example, AND 0xfffffe inverts to 0xff000001, which turns off only depth test.
            foreach (int bit in setBits(~(int) _andOptions))
            {
                setOption(state, bit, false);
            }

            foreach (int bit in setBits((int) _orOptions))
            {
                setOption(state, bit, true);
            }
        }

        #endregion

        private void setOption(ZDrawState state, int bit, bool enable)
        {
            // Bits with no case here, including Clipping, leave the state unchanged.
            switch ((GeometryMode) bit)
            {
                case GeometryMode.DepthTest:
                    state.enableDepthTest = enable;
                    break;
                case GeometryMode.SmoothShading:
                    state.enableSmoothShading = enable;
                    break;
                case GeometryMode.CullBackFaces:
                    state.enableCullBackFaces = enable;
                    break;
                case GeometryMode.CullFrontFaces:
                    state.enableCullFrontFaces = enable;
                    break;
                case GeometryMode.Fog:
                    state.enableFog = enable;
                    break;
                case GeometryMode.Lighting:
                    state.enableLighting = enable;
                    break;
                case GeometryMode.TextureCoordGeneration:
                    state.enableTextureCoordGeneration = enable;
                    break;
                case GeometryMode.TextureCoordGenerationLinear:
                    state.enableTextureCoordGenerationLinear = enable;
                    break;
            }
        }

        private enum GeometryMode
        {
            DepthTest = 0x1,
            CullBackFaces = 0x200,
            CullFrontFaces = 0x400,
            Fog = 0x010000,
            Lighting = 0x020000,
            TextureCoordGeneration = 0x040000,
            TextureCoordGenerationLinear = 0x080000,
            SmoothShading = 0x200000,
            Clipping = 0x800000,
        }

        private uint _andOptions;
        private uint _orOptions;
    }
}
