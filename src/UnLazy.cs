/*
 * Provides two ways to hold a value behind one forced-value interface. UnLazy keeps a value given
 * up front. DelegateLazy runs a generator delegate on the first read of forced and keeps the
 * result for later reads. The static Lazy helpers wrap each constructor and return the interface
 * type, so callers such as ZNode.addChild can keep both kinds in one list.
 */
using System;

namespace ZViewer
{
    public class UnLazy<T> : ILazy<T>, ILazy
    {
        public UnLazy(T value)
        {
            _value = value;
        }

        object ILazy.forced
        {
            get { return forced; }
        }

        public T forced
        {
            get { return _value; }
        }

        // ---

        private T _value;
    }

    public class DelegateLazy<T> : ILazy<T>, ILazy
    {
        public DelegateLazy(LazyDelegate<T> generator)
        {
            _generator = generator;
        }

        object ILazy.forced
        {
            get { return forced; }
        }

        public T forced
        {
            get
            {
                // _forced is set only after the generator returns, so a generator that throws
                // leaves the value unforced and the next read calls it again.
                if (!_forced)
                {
                    lock (this)
                    {
                        _value = _generator();
                        _forced = true;
                    }
                }
                return _value;
            }
        }

        // --

        private LazyDelegate<T> _generator;
        private T _value = default(T);
        private bool _forced = false;
    }

    public static class Lazy
    {
        public static ILazy<T> unLazy<T>(T value)
        {
            return new UnLazy<T>(value);
        }

        public static ILazy<T> lazy<T>(LazyDelegate<T> generator)
        {
            return new DelegateLazy<T>(generator);
        }
    }
}
