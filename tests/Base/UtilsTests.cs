/*
 * Checks two maths utilities on small inputs. One is a topological sort that orders values by a
 * successor function, and the other is an interval set's subtraction.
 */
using System.Collections.Generic;
using Base.Utils;
using Base.Utils.Maths;
using Xunit;

namespace Tests.Base
{
    public class TopologicalSorterTests
    {
        [Fact]
        public void PutsEachValueAfterItsPredecessorsAndDropsCycles() {
            // Each key maps to the values that must come after it. In this map, x and y each
            // follow the other, which makes a cycle.
            var following = new Dictionary<string, string[]> {
                ["c"] = new string[0],
                ["b"] = new[] { "c" },
                ["a"] = new[] { "b", "c" },
                ["x"] = new[] { "y" },
                ["y"] = new[] { "x" },
            };
            var sorted = TopologicalSorter.Sort(new List<string> { "c", "b", "a", "x", "y" }, v => following[v]);
            // The input order is c, b, a, but the sort must return a, b, c. Neither member of the
            // x and y cycle may appear in the result.
            Assert.Equal(new[] { "a", "b", "c" }, sorted);
        }
    }

    public class IntervalSetTests
    {
        [Fact]
        public void SubtractingAMiddlePieceSplitsTheIntervalInTwo() {
            var set = new IntervalSet();
            set.Add(new Interval(0f, 10f));
            // Removing 3..5 from 0..10 leaves 0..3 and 5..10, and the set must still pass IsValid
            // after the split.
            set.Subtract(new Interval(3f, 5f));
            Assert.Equal(new[] { new Interval(0f, 3f), new Interval(5f, 10f) }, set.Intervals);
            Assert.True(set.IsValid());
        }
    }
}
