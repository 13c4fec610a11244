/*
 * Opens a window for scene content. The factory is registered for ZScene through its UIFactory
 * attribute. It wraps the content in a ZSceneUI model and builds a view that binds to that model
 * and shows itself.
 */
using System.Windows;

namespace ZViewer
{
    public class ZContentViewUI : Window
    {
    }

    /// <summary>
    /// Interaction logic for ZSceneContentView.xaml
    /// </summary>
    public partial class ZSceneContentView : ZContentViewUI
    {
        ZSceneUI _uiModel;

        public ZSceneContentView(ZSceneUI uiModel)
        {
            _uiModel = uiModel;
            DataContext = _uiModel;
            InitializeComponent();
            // The window is shown inside the constructor, so createViewUI hands back a window that
            // is already open.
            Show();
        }
    }

    [ZViewer.ui.UIFactory(arg=typeof(ZScene), res=typeof(IZContentViewFactory))]
    public class SceneContentViewFactory : IZContentViewFactory
    {
        ZContentViewUI IZContentViewFactory.createViewUI(ZViewer.ui.UIFactory factory, ZProject project, object content)
        {
            var uiModel = new ZSceneUI(factory, (ZScene)content);
            return new ZSceneContentView(uiModel);
        }
    }
}
