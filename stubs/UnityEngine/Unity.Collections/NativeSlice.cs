// Stand-in of the engine maker's Unity.Collections NativeSlice: a window onto part of a NativeArray, sharing its storage.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeSlice<T> : IEnumerable<T> where T : struct
    {
        private readonly T[] _items;
        private readonly int _start;

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            if (start < 0 || length < 0 || start + length > array.Length) throw new ArgumentOutOfRangeException(nameof(start));
            // The slice keeps its own reference to the storage, so it stays usable after the array
            // is disposed, where Unity's safety checks would throw.
            _items = array._items;
            _start = start;
            Length = length;
        }

        public int Length { get; }

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)Length) throw new IndexOutOfRangeException();
                return _items[_start + index];
            }
            set
            {
                if ((uint)index >= (uint)Length) throw new IndexOutOfRangeException();
                _items[_start + index] = value;
            }
        }

        internal void Sort(IComparer<T> comparer) => Array.Sort(_items, _start, Length, comparer);

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Length; i++) yield return _items[_start + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NativeSortExtension
    {
        public static void Sort<T, U>(this NativeSlice<T> slice, U comparer) where T : struct where U : IComparer<T>
        {
            slice.Sort(comparer);
        }
    }
}
