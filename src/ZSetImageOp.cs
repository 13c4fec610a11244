/*
 * Decodes a set-image command into a format, texel size, width and a cursor to the image data. On
 * draw it becomes the current image in ZDrawState for later tile loads and palette loads.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    internal class ZSetImageOp : ZDisplayOp
    {
        #region Constructors

        public ZSetImageOp(ZReadContext reader)
        {
            uint word = reader.readUInt24();
            ZCursor addr = reader.readIndirectCursor();

            // Format is bits 21 to 23 and size is bits 19 to 20. Width is the low 12 bits plus
            // one, so a field of 31 gives 32.
            _options.format = (ZImageFormat) ((word >> 21) & 7);
            _options.size = (word >> 19) & 3;
            _options.width = (word & 0xfff) + 1;
            _options.dataCursor = addr;
        }

        #endregion

        #region IZNode

        protected override string createLabel()
        {
            return string.Format("set.image format:{0} size:{1} width:{2}",
                _options.format, _options.size, _options.width);
        }

        #endregion

        #region IZDrawable

        public override void draw(ZDrawState state)
        {
            state.imageOptions = _options;
        }

        #endregion

        private ZSetImageOptions _options;
    }
}
