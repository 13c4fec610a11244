/*
 * Adds createTreeNode to UIFactory. It looks up the ZTreeNodeFactory component for the object and
 * delegates node creation to it.
 */
using System.Windows.Forms;

namespace ZViewer
{
    public static class ZTreeNodeHelpers
    {
        public static TreeNode createTreeNode(this ZViewer.ui.UIFactory factory, object arg)
        {
            var treeViewFactory = factory.findComponentForObject<ZTreeNodeFactory>(arg);
            return treeViewFactory.createTreeNodeBase(arg);
        }
    }
}
