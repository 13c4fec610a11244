/*
 * Base for every display-list command; each command draws itself into a shared ZDrawState.
 */
#region Using Directives


using System.Windows.Forms;

#endregion

namespace ZViewer
{
    public abstract class ZDisplayOp : ZNode
    {
        public abstract void draw(ZDrawState state);
    }
}
