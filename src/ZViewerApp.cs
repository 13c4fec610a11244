/*
 * Declares the WPF application class; its constructor adds nothing to the base Application setup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZViewer
{
    public class ZViewerApp : Application
    {
        public ZViewerApp()
        {
        }
    }
}
