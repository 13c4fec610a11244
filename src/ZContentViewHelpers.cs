/*
 * Extends UIFactory with a lookup that finds the content-view factory registered for the object's
 * type or its nearest base type and uses it to build a view, returning null when no factory is
 * registered.
 */
using System.Windows;

namespace ZViewer
{
    static public class ZContentViewHelpers
    {
        static public ZContentViewUI createViewUI(this ui.UIFactory factory, ZProject project, object content)
        {
            var viewUIFactory = factory.findComponentForObject<IZContentViewFactory>(content);
            if (viewUIFactory == null)
                return null;

            return viewUIFactory.createViewUI(factory, project, content);
        }
    }
}
