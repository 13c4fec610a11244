/*
 * Base class for tree nodes. A node builds its label once, on demand, and holds its children as
 * lazy references, so a child can be produced only when first enumerated through children. Adding
 * a child raises the children-changed event. createView pairs a Windows Forms TreeNode with a
 * ZNodeMediator for this node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZViewer
{
    public abstract class ZNode
    {
        public string label
        {
            get
            {
                // The label is cached after the first non-null result, so it keeps that value even
                // if the state createLabel used changes later.
                if (_label == null)
                {
                    _label = createLabel();
                }
                return _label;
            }
        }

        public ZParsedUnit parsedUnit
        {
            get { return _parsedUnit; }
            set { _parsedUnit = value; }
        }

        public TreeNode createView()
        {
            TreeNode node = new TreeNode(label);
            new ZNodeMediator(this, node);
            return node;
        }

        public delegate void ChildrenChangedHandler(ZNode node);

        public virtual void dump(TreeNodeCollection parent)
        {
        }

        public void addChild(ZNode node)
        {
            if (node == null)
            {
                throw new Exception("Bad!!!");
            }
            // Eager nodes are wrapped in an already-forced lazy so that both kinds share one list.
            addChild(Lazy.unLazy(node));
        }

        public void addChild(ILazy<ZNode> node)
        {
            _lazyChildren.Add(node);
            if (childrenChanged != null)
            {
                childrenChanged(this);
            }
        }

        public bool hasChildren
        {
            // Counts lazy entries without forcing any of them.
            get { return _lazyChildren.Count > 0; }
        }

        public T findChildOfType<T>() where T : ZNode
        {
            // Walking children forces each lazy child in turn until a match is found, so
            // generators for earlier children run even when a later child is the match.
            foreach (ZNode node in children)
            {
                if (node is T)
                {
                    return node as T;
                }
            }
            return null;
        }

        public IEnumerable<ILazy<ZNode>> lazyChildren
        {
            get
            {
                // Yielding entry by entry hands out the children without exposing the list itself.
                foreach (ILazy<ZNode> node in _lazyChildren)
                {
                    yield return node;
                }
            }
        }

        public IEnumerable<ZNode> children
        {
            get
            {
                foreach (ILazy<ZNode> node in _lazyChildren)
                {
                    yield return node.forced;
                }
            }
        }

        public event ChildrenChangedHandler onChildrenChanged
        {
            add { childrenChanged += value; }
            remove { childrenChanged -= value; }
        }

        // ---

        protected abstract string createLabel();

        // ---

        private List<ILazy<ZNode>> _lazyChildren = new List<ILazy<ZNode>>();
        private string _label;
        private ZParsedUnit _parsedUnit;
        private ChildrenChangedHandler childrenChanged;
    }
}
