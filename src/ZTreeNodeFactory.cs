/*
 * Builds WinForms tree nodes for objects. ZTreeNodeFactory is the untyped entry point; its generic
 * subclass casts the argument to its own type. The default factory is registered for object. It
 * unwraps ILazy values, labels the node, tags it with the object and adds one child group per
 * property marked UIChildContent. Each child goes through factory.createTreeNode, so it gets
 * whichever factory matches its own type.
 */
using System.Collections.Generic;

using System.Windows.Forms;

namespace ZViewer
{
    public abstract class ZTreeNodeFactory : ZViewer.ui.UIComponent
    {
        public abstract TreeNode createTreeNodeBase(object arg);
    }

    public abstract class ZTreeNodeFactory<Arg> : ZTreeNodeFactory
    {
        public abstract TreeNode createTreeNode(Arg arg);
        public override TreeNode createTreeNodeBase(object arg) { return createTreeNode((Arg)arg); }
    }

    [ZViewer.ui.UIFactory(arg=typeof(object), res=typeof(ZTreeNodeFactory))]
    public class ZDefaultTreeNodeFactory : ZTreeNodeFactory<object>
    {
        public override TreeNode createTreeNode(object arg)
        {
            // Unwraps nested lazies until a value that is not lazy is reached. The node and its
            // tag hold that value.
            while (arg is ILazy)
                arg = (arg as ILazy).forced;

            var node = new TreeNode();
            node.Text = ZViewer.ui.UILabel.getUILabel(arg);
            node.Tag = arg;

            foreach (var prop in arg.GetType().GetProperties())
            {
                var atts = System.Attribute.GetCustomAttributes(prop, typeof(ZViewer.ui.UIChildContentAttribute), true);

                // A property becomes a child group only when it has exactly one UIChildContent
                // attribute.
                if (atts.Length == 1)
                {
                    var attInstance = atts[0] as ZViewer.ui.UIChildContentAttribute;

                    // The group node is labelled with the attribute's name and holds one node per
                    // element of the property's enumerable.
                    var childNodeContainer = new TreeNode(attInstance.name);
                    node.Nodes.Add(childNodeContainer);

                    var childContainer = prop.GetValue(arg, null) as System.Collections.IEnumerable;

                    var childList = new List<object>();

                    foreach (var child in childContainer)
                        childList.Add(child);

                    foreach (var child in childList)
                        childNodeContainer.Nodes.Add(factory.createTreeNode(child));
                }
            }

            return node;
        }
    }
}
