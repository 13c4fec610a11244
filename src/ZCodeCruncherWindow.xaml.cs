/*
 * A window whose data context is a view model holding a project, an editable file list and a
 * crunch command. The context is set before InitializeComponent so bindings created while loading
 * see it. The window shows itself from its constructor.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ZViewer.ui;

namespace ZViewer
{
    /// <summary>
    /// Interaction logic for ZCodeCruncherWindow.xaml
    /// </summary>
    public partial class ZCodeCruncherWindow : System.Windows.Window
    {
        public ZCodeCruncherWindow(ZProject project)
        {
            DataContext = new ZCodeCruncherUI(project);
            InitializeComponent();
            Show();
        }
    }

    public class ZCodeCruncherUI
    {
        public ZCodeCruncherUI(ZProject project)
        {
            _project = project;
            _crunchCommand = new UICommand<object>(crunch);
        }

        private void crunch(object sender)
        {
            // Each file is created at a running offset. If the first file expands to 0x100 bytes,
            // the second starts at 0x100, so files are laid out in list order.
            int offset = 0;
            foreach (ZFile file in _files)
            {
                ZCodeFile codeFile = ZCodeFile.create(_project, file, offset);
                offset += codeFile.expandedSize;
            }
        }

        public ZProject project
        {
            get { return _project; }
        }

        public UICommand crunchCommand
        {
            get { return _crunchCommand; }
        }

        public IList<ZFile> files
        {
            get { return _files; }
        }

        // --

        private ZProject _project;
        private UICommand _crunchCommand;
        private ObservableCollection<ZFile> _files = new ObservableCollection<ZFile>();
    }
}
