/*
 * Adds context menu items for a given value to a ContextMenu.
 */
using System.Windows.Controls;

namespace ZViewer.ui
{
    public interface IUIMenuBuilder
    {
        void createItems(ContextMenu menu, object value);
    }
}
