/*
 * Builds a window with two tabs, "Files" and "Scenes", listing the project's ZFile and ZScene
 * items. Each tab holds a ZSimpleListView made from _project.getAll<T>(). Its columns come from
 * the item type's UIProperty-marked properties.
 */
using System.Windows.Controls;

namespace ZViewer
{
    using System.Windows;

    public class ZProjectWindowTemp : Window
    {
        ZViewer.ui.UIFactory _factory;
        ZProject _project;

        public ZProjectWindowTemp(ZViewer.ui.UIFactory factory, ZProject project)
        {
            _factory = factory;
            _project = project;

            var tabControl = new TabControl();
            this.Content = tabControl;

            var fileTab = new TabItem();
            fileTab.Header = new TextBlock { Text = "Files" };
            fileTab.Content = createProjectItemList<ZFile>();
            tabControl.Items.Add(fileTab);

            var sceneTab = new TabItem();
            sceneTab.Header = new TextBlock { Text = "Scenes" };
            sceneTab.Content = createProjectItemList<ZScene>();
            tabControl.Items.Add(sceneTab);
        }
        
        /// <summary>
        /// allowEdits is left false on the list, so drops onto these lists are refused.
        /// </summary>
        public ZSimpleListView createProjectItemList<T>()
        {
            return ZSimpleListView.create<T>(_factory, _project.getAll<T>());
        }
    }
}
