/*
 * Decodes a set-tile command into a tile descriptor. On draw it is stored in slot tileIdx of
 * ZDrawState.setTileOptions, where later load and draw steps read its tmem slot, format, size and
 * wrap options.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZSetTileOp : ZDisplayOp
    {
        #region Constructors

        public ZSetTileOp(ZReadContext reader)
        {
            uint word1 = reader.readUInt24();
            // The second word is read as a full 32 bits, unlike the 24-bit first word.
            uint word2 = reader.readUInt32();

            _options.format = ((word1 >> 21) & 7);
            _options.size = ((word1 >> 19) & 3);
            _options.line = ((word1 >> 9) & 0x1ff);
            // This masks 9 bits, so the tmem index stays in the range 0 to 511.
            _options.tmem = (word1 & 0x1ff);

            // S options use bits 0 to 9: shift in bits 0 to 3, mask in 4 to 7, mirror in 8 and
            // clamp in 9. T options repeat that layout in bits 10 to 19.
            _options.sOptions.shift = (word2 >> 0) & 0xf;
            _options.sOptions.mask = (word2 >> 4) & 0xf;
            _options.sOptions.mirror = (((word2 >> 8) & 1) != 0);
            _options.sOptions.clamp = (((word2 >> 9) & 1) != 0);

            _options.tOptions.shift = (word2 >> 10) & 0xf;
            _options.tOptions.mask = (word2 >> 14) & 0xf;
            _options.tOptions.mirror = (((word2 >> 18) & 1) != 0);
            _options.tOptions.clamp = (((word2 >> 19) & 1) != 0);

            _options.palette = (word2 >> 20) & 0xf;
            // Masking with 7 keeps the index within the eight descriptor slots.
            _options.tileIdx = (word2 >> 24) & 7;
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return "set.tile";
        }

        #endregion

        #region IZDump

        public void dump(TreeNode root)
        {
            string label = "set.tile";
            root.Nodes.Add(label);
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            state.setTileOptions[_options.tileIdx] = _options;
        }

        #endregion

        private ZSetTileOptions _options;
    }
}
