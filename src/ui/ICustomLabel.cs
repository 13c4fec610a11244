/*
 * Lets an object supply its own label through getLabel.
 */
using System.Windows;

namespace ZViewer.ui
{
    public interface ICustomLabel
    {
        string getLabel();
    }
}
