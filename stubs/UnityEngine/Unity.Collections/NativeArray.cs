// Stand-in of the engine maker's Unity.Collections NativeArray: a fixed-length array held in managed memory; copies of the struct share the same storage, as native ones do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] _items;

        /// <summary>
        /// The allocator and options are ignored: storage is always managed and zeroed, even for
        /// UninitializedMemory, which Unity leaves uncleared.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            _items = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            _items = (T[])array.Clone();
        }

        public int Length => _items?.Length ?? 0;
        public bool IsCreated => _items != null;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Dispose()
        {
            if (_items == null) throw new ObjectDisposedException(nameof(NativeArray<T>));
            _items = null;
        }

        public T[] ToArray() => _items != null ? (T[])_items.Clone() : new T[0];

        public void CopyFrom(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("Arrays differ in length");
            Array.Copy(array, _items, array.Length);
        }

        public void CopyFrom(NativeArray<T> array) => CopyFrom(array._items ?? new T[0]);

        internal static NativeArray<T> FromBytes(byte[] bytes) => new NativeArray<T> { _items = MemoryMarshal.Cast<byte, T>(bytes).ToArray() };

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? new T[0])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
