// Stand-in of the engine maker's Unity.Collections NativeList: a growable list held in managed memory; copies of the struct share the same list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private List<T> _items;

        public NativeList(Allocator allocator) : this(0, allocator) { }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            _items = new List<T>(initialCapacity);
        }

        public int Length => _items?.Count ?? 0;
        public bool IsCreated => _items != null;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(T value) => _items.Add(value);

        public void Clear() => _items.Clear();

        public void RemoveAtSwapBack(int index)
        {
            _items[index] = _items[_items.Count - 1];
            _items.RemoveAt(_items.Count - 1);
        }

        public T[] ToArray() => _items != null ? _items.ToArray() : new T[0];

        /// <summary>A copy of the items: the stand-in's array does not alias the list.</summary>
        public NativeArray<T> AsArray() => new NativeArray<T>(ToArray(), Allocator.None);

        public void Dispose()
        {
            if (_items == null) throw new ObjectDisposedException(nameof(NativeList<T>));
            _items = null;
        }

        public static implicit operator NativeArray<T>(NativeList<T> list) => list.AsArray();

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? new List<T>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
