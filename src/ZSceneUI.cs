/*
 * Builds a toggleable drawing node for every map found in the scene's map-list operations, and
 * draws those nodes in order as one drawable. It is also the invalidation target for the nodes.
 * When a node is switched, invalidate raises the invalidated event so subscribers can redraw.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace ZViewer
{
    public class ZSceneUI : IZDrawable, IZInvalidation
    {
        public ZSceneUI(ui.UIFactory factory, ZScene scene)
        {
            _scene = scene;
            // Only ZMapListOp entries in scene.ops are used and all others are skipped. Each map's
            // name becomes its node's name.
            foreach (ZMapListOp op in scene.ops.OfType<ZMapListOp>())
            {
                foreach (ZMapBase map in op.maps)
                {
                    _nodes.Add(new ZDrawNodeUI(
                        this,
                        map,
                        map.name));
                }
            }
        }

        void IZDrawable.draw(ZDrawContext context)
        {
            foreach (ZDrawNodeUI node in nodes)
            {
                node.draw(context);
            }
        }

        public void invalidate()
        {
            // With no subscribers the call does nothing.
            if (invalidation != null)
            {
                invalidation();
            }
        }

        public event ZInvalidatedHandler invalidated
        {
            add { invalidation += value; }
            remove { invalidation -= value; }
        }

        public ZScene scene
        {
            get { return _scene; }
        }

        public IEnumerable<ZDrawNodeUI> nodes
        {
            get { return _nodes; }
        }

        // ---

        private ZInvalidatedHandler invalidation;
        private ZScene _scene;
        private ObservableCollection<ZDrawNodeUI> _nodes = new ObservableCollection<ZDrawNodeUI>();
    }
}
