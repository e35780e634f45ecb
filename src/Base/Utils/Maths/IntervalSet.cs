/*
 * Keeps a list of disjoint intervals sorted by position. IsValid checks that none is empty and
 * that each Max lies strictly below the next Min. Add and Subtract both call
 * GetIntersectingIntervalIndices, which finds the half-open index range [start, end) of stored
 * intervals touching the given one, and then splice the list in place. Add merges that run into
 * one interval, while Subtract trims or splits it. Shared endpoints count as touching, so adjacent
 * intervals merge.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace Base.Utils.Maths
{
    public class IntervalSet
    {
        public readonly List<Interval> Intervals = new List<Interval>();
        public bool IsEmpty => Intervals.Count == 0;
        public void Clear()
        {
            Intervals.Clear();
        }
        public void Add(Interval interval)
        {
            GetIntersectingIntervalIndices(interval, out var start, out var end);
            // An empty interval yields start -1 and is ignored.
            if (start < 0)
            {
                return;
            }
            // Nothing touches the new interval, so it is inserted at the index that keeps the
            // order.
            if (start == end)
            {
                Intervals.Insert(start, interval);
                return;
            }
            var min = Intervals[start].Min < interval.Min ? Intervals[start].Min : interval.Min;
            var max = Intervals[end - 1].Max > interval.Max ? Intervals[end - 1].Max : interval.Max;
            // Example: with [0,1], [2,3], [5,6], adding [0.5,2.5] gives start 0 and end 2. Then
            // min is 0 and max is 3, del 1 removes [2,3], and index 0 becomes [0,3].
            var del = end - start - 1;
            if (del > 0)
            {
                Intervals.RemoveRange(start + 1, del);
            }
            Intervals[start] = new Interval(min, max);
        }
        public void Subtract(Interval interval)
        {
            GetIntersectingIntervalIndices(interval, out var start, out var end);
            if (start >= end)
            {
                return;
            }
            // min_out means the first touched interval loses its whole left side; max_out means
            // the last touched one loses its whole right side.
            bool min_out = Intervals[start].Min >= interval.Min;
            bool max_out = Intervals[end - 1].Max <= interval.Max;
            if (min_out && max_out)
            {
                Intervals.RemoveRange(start, end - start);
                return;
            }
            if (min_out)
            {
                if (end - start - 1 > 0)
                {
                    Intervals.RemoveRange(start, end - start - 1);
                }
                // After the removal, the last touched interval sits at start, and only its part
                // above interval.Max is kept.
                Intervals[start] = new Interval(interval.Max, Intervals[start].Max);
                return;
            }
            if (max_out)
            {
                if (end - start - 1 > 0)
                {
                    Intervals.RemoveRange(start + 1, end - start - 1);
                }
                Intervals[start] = new Interval(Intervals[start].Min, interval.Min);
                return;
            }
            // both sides inside
            if (end - start - 1 == 0)
            {
                // A single interval straddles the cut, so it is duplicated and split into two. For
                // example, [0,10] minus [3,4] gives [0,3] and [4,10].
                Intervals.Insert(start + 1, Intervals[start]);
            }
            else if (end - start - 2 > 0)
            {
                // Keeps the first and last touched intervals and drops those between them.
                Intervals.RemoveRange(start + 1, end - start - 2);
            }
            Intervals[start] = new Interval(Intervals[start].Min, interval.Min);
            Intervals[start + 1] = new Interval(interval.Max, Intervals[start + 1].Max);
        }
        public bool GetIntersectingIntervalIndices(Interval interval, out int start, out int end)
        {
            if (interval.IsEmpty)
            {
                start = end = -1;
                return false;
            }
            start = Intervals.BinarySearch(interval);
            if (start < 0)
            {
                start = ~start;
            }
            // The binary search gives a position under Interval's own comparison. This loop steps
            // back over any earlier interval whose Max still reaches interval.Min.
            while (start > 0 && Intervals[start - 1].Max >= interval.Min)
            {
                --start;
            }
            end = start;
            // End is extended over every interval that starts at or before interval.Max.
            while (end < Intervals.Count && Intervals[end].Min <= interval.Max)
            {
                ++end;
            }
            return start < end;
        }
        public bool Intersects(Interval interval)
        {
            return GetIntersectingIntervalIndices(interval, out var s, out var e);
        }
        public bool Intersects(float v)
        {
            // A single value is tested as the zero-width interval [v, v].
            return Intersects(new Interval(v, v));
        }
        public IEnumerable<Interval> GetIntersecting(Interval interval)
        {
            // For an empty interval both indices are -1, so nothing is yielded.
            GetIntersectingIntervalIndices(interval, out var s, out var e);
            for (var i = s; i < e; ++i)
            {
                yield return Intervals[i];
            }
        }
        public bool IsValid()
        {
            for (int i = 0; i < Intervals.Count; i++)
            {
                if (Intervals[i].IsEmpty)
                {
                    return false;
                }
                if (i < Intervals.Count - 1)
                {
                    if (Intervals[i].Max >= Intervals[i + 1].Min)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
