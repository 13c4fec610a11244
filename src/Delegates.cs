/*
 * Shared contracts: lazily forced values, a parse callback taking a reader and segments, and an
 * invalidation event.
 */
using System.Xml.Serialization;

namespace ZViewer
{
    public interface ILazy
    {
        object forced { get; }
    }

    public interface ILazy<T>
        : ILazy
    {
        /// <summary>
        /// The new modifier hides the object-typed forced, so typed callers get T while ILazy
        /// callers still get object.
        /// </summary>
        new T forced { get; }
    }

    public delegate T LazyDelegate<T>();

    public delegate void ParseVoid(ZReader reader, ZSegments segments);

    public delegate void ZInvalidatedHandler();

    public interface IZInvalidation
    {
        void invalidate();
        event ZInvalidatedHandler invalidated;
    }
}
