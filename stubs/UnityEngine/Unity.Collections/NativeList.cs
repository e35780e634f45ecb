// Stand-in of the engine maker's Unity.Collections NativeList: a growable list held in managed memory; copies of the struct share the same list.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeList<T> : IDisposable where T : struct
    {
        private List<T> _items;

        public NativeList(Allocator allocator)
        {
            _items = new List<T>();
        }

        public int Length => _items?.Count ?? 0;

        public void Add(T value) => _items.Add(value);

        public void Dispose()
        {
            if (_items == null) throw new ObjectDisposedException(nameof(NativeList<T>));
            _items = null;
        }

        /// <summary>A copy of the items: the stand-in's array does not alias the list.</summary>
        public static implicit operator NativeArray<T>(NativeList<T> list) => new NativeArray<T>(list._items != null ? list._items.ToArray() : new T[0], Allocator.None);
    }
}
