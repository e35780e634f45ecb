using System.Collections.Generic;

namespace Base.Utils
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A sequence of just this item.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            yield return item;
        }
    }
}
