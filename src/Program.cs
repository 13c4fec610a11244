using System;

namespace ZViewer
{
    static class Program
    {
        /// <summary>
        /// Starts the Forms viewer beside the WPF application that hosts its WPF windows.
        /// </summary>
        [STAThread]
        static void Main()
        {
            new ZViewerApp();
            var window = new MainWindow();
            // MainWindow closes itself in its constructor when the ROM dialog is cancelled.
            if (!window.IsDisposed)
            {
                System.Windows.Forms.Application.Run(window);
            }
        }
    }
}
