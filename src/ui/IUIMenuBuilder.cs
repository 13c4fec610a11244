using System.Windows.Controls;

namespace ZViewer.ui
{
    public delegate void UIExecuteCommand<T>(T arg);
    /// <summary>
    /// Adds context menu items for the given value.
    /// </summary>
    public interface IUIMenuBuilder
    {
        void createItems(ContextMenu menu, object value);
    }
}
