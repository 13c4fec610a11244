/*
 * Wraps a drawable with a display name, an on/off switch and a child list, so scene parts can be
 * toggled individually. Drawing passes through only while the node is enabled. Setting enabled
 * notifies the shared invalidation object so a view can redraw.
 */
using System.Collections.ObjectModel;

namespace ZViewer
{
    public class ZDrawNodeUI : IZDrawable
    {
        public ZDrawNodeUI(IZInvalidation invalidation, IZDrawable drawable, string name)
        {
            _invalidation = invalidation;
            _drawable = drawable;
            _name = name;
        }

        public void draw(ZDrawContext context)
        {
            if (_enabled)
            {
                _drawable.draw(context);
            }
        }

        public string name
        {
            get { return _name; }
        }

        public Collection<ZDrawNodeUI> children
        {
            get { return _children; }
        }

        public bool enabled
        {
            get { return _enabled; }
            set 
            { 
                _enabled = value;
                // Invalidation is raised on every set, even when the value does not change.
                _invalidation.invalidate();
            }
        }

        // ---

        private IZInvalidation _invalidation;
        private IZDrawable _drawable;
        private string _name;
        private ObservableCollection<ZDrawNodeUI> _children = new ObservableCollection<ZDrawNodeUI>();
        /// <summary>
        /// Nodes start disabled, so nothing draws until a node is switched on.
        /// </summary>
        private bool _enabled = false;
    }
}
