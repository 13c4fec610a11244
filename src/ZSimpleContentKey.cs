/*
 * Internal struct that pairs a Type with a ZCursor.
 */
using System;

namespace ZViewer
{
    internal struct ZSimpleContentKey
    {
        public Type type;
        public ZCursor cursor;
    }
}
