/*
 * A non-generic enumerable that also reports its elements' Type.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ZViewer
{
    public interface IZList : IEnumerable
    {
        Type elementType { get; }
    }
}
