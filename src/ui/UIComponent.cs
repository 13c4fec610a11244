/*
 * Base class that gives UI components access to their UIFactory through _factory.
 */
namespace ZViewer.ui
{
    public class UIComponent
    {
        internal UIFactory _factory;

        public UIFactory factory { get { return _factory; } }
    }
}
