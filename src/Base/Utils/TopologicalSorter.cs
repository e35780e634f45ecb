/*
 * Orders values so that each appears before the values its callback names as following.
 * SortPreceding does the opposite, placing each value after those named as preceding. Sorter gives
 * each value a reference count of one for itself plus one per incoming edge. It then decrements
 * every value in input order; a value is emitted when its count reaches zero, and its successors
 * are decremented in turn. Values caught in a cycle never reach zero and are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Base.Utils
{
    public static class TopologicalSorter
    {
        public static List<T> Sort<T>(IList<T> values, Func<T, IEnumerable<T>> followingValues, IEqualityComparer<T> valueEq = null) {
            var tSort = new Sorter<T>(followingValues, valueEq);
            return tSort.Sort(values);
        }

        /// <summary>
        /// For SortPreceding, predecessor edges are walked as if they were successors over the
        /// reversed input, and the result is reversed at the end.
        /// </summary>
        public static List<T> SortPreceding<T>(IList<T> values, Func<T, IEnumerable<T>> precedingValues, IEqualityComparer<T> valueEq = null) {
            var tSort = new Sorter<T>(precedingValues, valueEq, true);
            return tSort.Sort(values);
        }

        public class Sorter<T>
        {
            public Func<T, IEnumerable<T>> FollowingValues;
            public bool                    Reverse;

            public List<T> Sorted = new List<T>();
            
            /// <summary>
            /// Remaining references per value; a value is removed as soon as it is emitted.
            /// </summary>
            private readonly Dictionary<T, int> _valueRefCounts;

            public Sorter(Func<T, IEnumerable<T>> followingValues, IEqualityComparer<T> valueEq = null, bool reverse = false) {
                FollowingValues = followingValues;
                Reverse = reverse;
                // When valueEq is null, the dictionary falls back to the default equality
                // comparer.
                _valueRefCounts = new Dictionary<T, int>(valueEq);
            }

            private void IncValueRefCount(T value) {
                // Every value the callback returns must be in the input list, or this lookup
                // throws KeyNotFoundException.
                _valueRefCounts[value] = _valueRefCounts[value] + 1;
            }

            private void DecValueRefCount(T value) {
                int newRefCount = _valueRefCounts[value] - 1;
                if (newRefCount > 0) {
                    _valueRefCounts[value] = newRefCount;
                    return;
                }

                Sorted.Add(value);
                _valueRefCounts.Remove(value);
                
                foreach (var followingValue in FollowingValues(value)) {
                    DecValueRefCount(followingValue);
                }
            }
            
            public List<T> Sort(IList<T> values) {
                Sorted.Clear();
                _valueRefCounts.Clear();
                
                foreach (var v in values) {
                    // Input values are expected to be distinct, because the second decrement of a
                    // duplicate finds its key already removed. E.g. with a→b, a starts at 1 and b
                    // at 2.
                    _valueRefCounts[v] = 1;
                }
                
                foreach (var v in values) {
                    foreach (var v0 in FollowingValues(v)) 
                        IncValueRefCount(v0);
                }
                
                // Continuing a→b: decrementing a emits a and drops b to 1, then decrementing b
                // emits b.
                foreach (var v in (Reverse ? values.Reverse() : values))
                    DecValueRefCount(v);
                
                if (Reverse)
                    Sorted.Reverse();
                
                // Returns the Sorted field itself, so the next Sort on the same Sorter clears it.
                return Sorted;
            }

        }
    }
}
