/*
 * Builds a window with a single Files tab that holds a one-column grid. Three titled, editable
 * ZFile lists are stacked in that grid, one per row. The collection behind each list is kept in a
 * field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ZViewer.ui;

namespace ZViewer
{
    public class ZActorViewer : System.Windows.Window
    {
        public ZActorViewer(UIFactory uiFactory)
        {
            _factory = uiFactory;

            TabControl tabs = new TabControl();
            Content = tabs;

            TabItem fileItem = new TabItem();
            fileItem.Header = new System.Windows.Controls.TextBlock { Text = "Files" };
            tabs.Items.Add(fileItem);
            Grid fileGrid = new System.Windows.Controls.Grid();
            fileGrid.ColumnDefinitions.Add(new ColumnDefinition { });
            fileItem.Content = fileGrid;

            // Order matters here: each call appends a grid row, so the code, hierarchy and
            // animation lists land in rows 0, 1 and 2.
            _codeFiles = createFileList("Code Files", fileGrid);
            _hierarchyFiles = createFileList("Hierarchy Files", fileGrid);
            _animationFiles = createFileList("Animation Files", fileGrid);
        }

        private ObservableCollection<ZFile> createFileList(string title, Grid grid)
        {
            // The current row count is the index of the row about to be added, so with two rows
            // already present this box goes into row 2.
            int gridRow = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition());

            ObservableCollection<ZFile> collection = new ObservableCollection<ZFile>();

            ZSimpleListView view = ZSimpleListView.create<ZFile>(_factory, collection);
            view.allowEdits = true;

            GroupBox box = new GroupBox();
            box.Header = new TextBlock { Text = title };
            box.Content = view;
            box.SetValue(Grid.RowProperty, gridRow);
            box.SetValue(Grid.ColumnProperty, 0);

            grid.Children.Add(box);

            return collection;
        }

        // ---

        private UIFactory _factory;
        private ObservableCollection<ZFile> _codeFiles;
        private ObservableCollection<ZFile> _hierarchyFiles;
        private ObservableCollection<ZFile> _animationFiles;
    }
}
