/*
 * Declares ZMapOp, an empty abstract base class that cannot be instantiated.
 */
namespace ZViewer
{
    public abstract class ZMapOp
    {
    }
}
