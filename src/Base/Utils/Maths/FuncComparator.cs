using System;
using System.Collections.Generic;

namespace Base.Utils.Maths
{
    /// <summary>
    /// Compares items by the key that CompareFunc gives for each.
    /// </summary>
    public class FuncComparator<T, TKey> : IComparer<T>
    {
        public Func<T, TKey> CompareFunc;

        public int Compare(T x, T y)
        {
            return Comparer<TKey>.Default.Compare(CompareFunc(x), CompareFunc(y));
        }
    }
}
