/*
 * Checks TopologicalSorter.Sort, where the delegate gives each value the values that follow it.
 */
using System.Collections.Generic;
using Base.Utils;
using Xunit;

namespace Tests.Base
{
    public class TopologicalSorterTests
    {
        [Fact]
        public void PutsEachValueAfterItsPredecessorsAndDropsCycles() {
            var following = new Dictionary<string, string[]> {
                ["c"] = new string[0],
                ["b"] = new[] { "c" },
                ["a"] = new[] { "b", "c" },
                ["x"] = new[] { "y" },
                ["y"] = new[] { "x" },
            };
            var sorted = TopologicalSorter.Sort(new List<string> { "c", "b", "a", "x", "y" }, v => following[v]);
            // a comes before b and c, and b before c; x and y follow each other in a cycle, and
            // both are left out.
            Assert.Equal(new[] { "a", "b", "c" }, sorted);
        }
    }
}
