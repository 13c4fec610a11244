/*
 * Pairs an outline header element with lazily built content.
 */
using System.Windows;

namespace ZViewer
{
    public struct ZOutlineContent
    {
        public UIElement header;
        public ILazy<UIElement> content;
    }
}
