/*
 * Defines generic helpers for parsed content: a per-type singleton that exposes a type's name, a
 * List subclass that reports its element type, and a content list that reads a given number of T
 * items in sequence from a reader and labels itself after T.
 */
using System;
using System.Collections.Generic;

namespace ZViewer
{
    public class ZNodeReaderParser<T> where T : ZNode, IZContent, new()
    {
        static public string getName()
        {
            return typeof(T).Name;
        }
        public string name { get { return getName(); } }
        static public ZNodeReaderParser<T> getInstance() { return _gInstance; }

        private ZNodeReaderParser() { }

        /// <summary>
        /// There is one instance per closed generic type, created when that type is first used.
        /// </summary>
        static private ZNodeReaderParser<T> _gInstance = new ZNodeReaderParser<T>();
    }

    public class ZList<T> : List<T>, IZList
    {
        public Type elementType { get { return typeof(T); } }
    }

    public class ZContentList<T> : IZContent<int>, ui.ICustomLabel where T : IZContent, new()
    {
        public string getLabel()
        {
            return "list of " + ui.UILabel.getLabelForType<T>();
        }

        /// <summary>
        /// Items are read back to back from the reader's current position, so count must match the
        /// data. A count of zero leaves the list empty, and repeated calls append to it.
        /// </summary>
        public void parse(ZReadContext reader, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _items.Add(reader.read<T>());
            }
        }

        [ui.UIContentList]
        public ZList<T> items { get { return _items; } }
        private ZList<T> _items = new ZList<T>();
    }
}
