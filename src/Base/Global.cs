using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Base
{
    /// <summary>
    /// General helpers for collections, numbers, strings and types, shared by the whole game.
    /// </summary>
    public static class Global
    {
        public static IEnumerable<T> Enumerate<T>(params T[] items)
        {
            return items ?? Array.Empty<T>();
        }

        /// <summary>
        /// The items, or none for null.
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// The value as the other type, when it is of that type underneath.
        /// </summary>
        public static TTo Cast<TTo, TFrom>(this TFrom value)
        {
            return (TTo)(object)value;
        }

        public static IEnumerable<T> AsEnumerable<T>(T item)
        {
            yield return item;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items) {
                action(item);
            }
        }

        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> items)
        {
            return items == null || items.Count == 0;
        }

        public static bool IsDefaultValue<T>(this T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }

        /// <summary>
        /// Adds the item unless the list holds it already; tells whether it was added.
        /// </summary>
        public static bool AddNotContained<T>(this ICollection<T> list, T item)
        {
            if (list.Contains(item)) {
                return false;
            }
            list.Add(item);
            return true;
        }

        public static void AddNotContained<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            foreach (T item in items) {
                AddNotContained(list, item);
            }
        }

        public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            foreach (T item in items) {
                list.Add(item);
            }
        }

        public static void AddList<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            AddRange(list, items);
        }

        public static void RemoveRange<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            foreach (T item in items) {
                list.Remove(item);
            }
        }

        public static int RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            int removed = 0;
            for (int i = list.Count - 1; i >= 0; i--) {
                if (predicate(list[i])) {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Removes every entry that matches and returns how many were removed.
        /// </summary>
        public static int RemoveWhere<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            List<TKey> keys = dictionary.Where(predicate).Select(p => p.Key).ToList();
            foreach (TKey key in keys) {
                dictionary.Remove(key);
            }
            return keys.Count;
        }

        /// <summary>
        /// Keeps in the list only the items that match.
        /// </summary>
        public static void Filter<T>(this IList<T> list, Func<T, bool> predicate)
        {
            RemoveWhere(list, item => !predicate(item));
        }

        public static T RemoveLast<T>(this IList<T> list)
        {
            T last = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return last;
        }

        public static T PopLast<T>(this IList<T> list)
        {
            return RemoveLast(list);
        }

        /// <summary>
        /// The items turned so that the one at index count comes first and the ones before it
        /// follow the last.
        /// </summary>
        public static IEnumerable<T> RotateRight<T>(this IEnumerable<T> items, int count)
        {
            return items.Skip(count).Concat(items.Take(count));
        }

        /// <summary>
        /// Grows or shrinks the list to the size; new places hold the fill value.
        /// </summary>
        public static void Resize<T>(this List<T> list, int size, T fill)
        {
            if (size < list.Count) {
                list.RemoveRange(size, list.Count - size);
            }
            while (list.Count < size) {
                list.Add(fill);
            }
        }

        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            int index = 0;
            foreach (T element in items) {
                if (EqualityComparer<T>.Default.Equals(element, item)) {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The index of the first item that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T element in items) {
                if (predicate(element)) {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Searches a list sorted by the key that compare measures items against. The index of a
        /// matching item, or the complement of the index where the key would be inserted.
        /// </summary>
        public static int BinarySearch<T, TKey>(this IList<T> list, TKey key, Func<T, TKey, int> compare)
        {
            int low = 0;
            int high = list.Count - 1;
            while (low <= high) {
                int mid = low + (high - low) / 2;
                int order = compare(list[mid], key);
                if (order == 0) {
                    return mid;
                }
                if (order < 0) {
                    low = mid + 1;
                } else {
                    high = mid - 1;
                }
            }
            return ~low;
        }

        public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++) {
                if (match(list[i])) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Whether the set holds at least one item of the subset, or with all set, every one.
        /// </summary>
        public static bool ContainsSubset<T>(this IEnumerable<T> set, IEnumerable<T> subset, bool all = false, IEqualityComparer<T> comparer = null)
        {
            var items = new HashSet<T>(set ?? Enumerable.Empty<T>(), comparer ?? EqualityComparer<T>.Default);
            subset = subset ?? Enumerable.Empty<T>();
            return all ? subset.All(items.Contains) : subset.Any(items.Contains);
        }

        public static HashSet<T> ToHashSet<T>(IEnumerable<T> items)
        {
            return new HashSet<T>(items);
        }

        public static void Shuffle<T>(IList<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--) {
                int j = random.Next(i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// Picks an item with a chance in proportion to its weight; default when the weights sum to
        /// nothing.
        /// </summary>
        public static T WeightedRandomElement<T>(IList<T> list, Func<T, float> weight, Random random)
        {
            float total = list.Sum(item => Math.Max(0f, weight(item)));
            if (total <= 0f) {
                return default(T);
            }
            float roll = (float)random.NextDouble() * total;
            foreach (T item in list) {
                roll -= Math.Max(0f, weight(item));
                if (roll < 0f) {
                    return item;
                }
            }
            return list.Last(item => weight(item) > 0f);
        }

        public static float Range(Random random, float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// A whole number from min up to, but not including, max.
        /// </summary>
        public static int Range(Random random, int min, int max)
        {
            return random.Next(min, max);
        }

        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            return ClampHigh(ClampLow(value, min), max);
        }

        public static T ClampLow<T>(this T value, T min) where T : IComparable<T>
        {
            return value.CompareTo(min) < 0 ? min : value;
        }

        public static T ClampHigh<T>(this T value, T max) where T : IComparable<T>
        {
            return value.CompareTo(max) > 0 ? max : value;
        }

        public static int IncRotate(this int index, int count)
        {
            return (index + 1) % count;
        }

        public static int DecRotate(this int index, int count)
        {
            return (index - 1 + count) % count;
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T tmp = a;
            a = b;
            b = tmp;
        }

        public static int CombineHashCodes(int h1, int h2)
        {
            return unchecked(((h1 << 5) + h1) ^ h2);
        }

        public static int CountSetBits(this uint mask)
        {
            int count = 0;
            while (mask != 0) {
                mask &= mask - 1;
                count++;
            }
            return count;
        }

        public static int CountSetBits(this ulong mask)
        {
            int count = 0;
            while (mask != 0) {
                mask &= mask - 1;
                count++;
            }
            return count;
        }

        public static string StripSuffix(this string s, string suffix)
        {
            return s.EndsWith(suffix) ? s.Substring(0, s.Length - suffix.Length) : s;
        }

        public static string GetName(Enum value)
        {
            return Enum.GetName(value.GetType(), value);
        }

        public static IEnumerable<Type> GetSubclassesOf(Type baseType, Assembly assembly)
        {
            return assembly.GetTypes().Where(t => t.IsSubclassOf(baseType));
        }
    }
}
