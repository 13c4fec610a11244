/*
 * Decodes a texture command into a level, a tile, an enable flag and two scales. On draw it
 * replaces ZDrawState.textureOptions, which flush reads to decide whether to texture and from
 * which tile.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZTextureOp : ZDisplayOp
    {
        #region Constructors

        public ZTextureOp(ZReadContext reader)
        {
            uint word = reader.readUInt24();
            // Level is bits 11 to 13 and tile is bits 8 to 10. Texturing counts as enabled when
            // any of the low eight bits is nonzero.
            _options.level = (word >> 11) & 7;
            _options.tile = (word >> 8) & 7;
            _options.enable = ((word & 0xff) != 0);
            // Each scale is a 16-bit value divided by 0x00200000, so 0xffff gives about 0.031.
            _options.scaleS = reader.readUInt16() / (float) 0x00200000;
            _options.scaleT = reader.readUInt16() / (float) 0x00200000;
        }

        #endregion

        #region IZNode
        
        protected override string createLabel()
        {
            // A disabled command shows no operands.
            if (_options.enable)
            {
                return string.Format("texture.enable level:{0} tile:{1}" +
                    " scale:({2}, {3})", _options.level, _options.tile,
                    _options.scaleS, _options.scaleT);
            }
            else
            {
                return "texture.disable";
            }
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            string label;
            if (_options.enable)
            {
                label = string.Format("texture.enable level:{0} tile:{1}" +
                    " scale:({2}, {3})", _options.level, _options.tile,
                    _options.scaleS, _options.scaleT);
            }
            else
            {
                label = "texture.disable";
            }
            root.Nodes.Add(label);
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            state.textureOptions = _options;
        }

        #endregion

        private ZTextureOptions _options;
    }
}
