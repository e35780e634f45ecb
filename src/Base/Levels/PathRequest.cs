/*
 * Base for path queries from Src to Dst. A subclass's Calculate fills Path with nodes whose
 * CumulativeDistance grows along the path, and the helpers then map a travelled distance to a
 * segment and to a point. UpdatePathDistances fills in distances that are still negative.
 * Transform moves the endpoints and every node together.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels
{
    public abstract class PathRequest
    {
        public readonly BaseMap BaseMap;

        public readonly List<PathNode> Path = new List<PathNode>();

        public PathStatus Status;
        public Vector3 Src;
        public Vector3 Dst;

        protected PathRequest(BaseMap baseMap)
        {
            BaseMap = baseMap;
        }

        /// <summary>
        /// The total length is the last node's cumulative distance; an empty path gives NaN.
        /// </summary>
        public float Length => Path.LastOrDefault()?.CumulativeDistance ?? float.NaN;

        public abstract void Calculate();

        public virtual float GetDistance(Vector3 a, Vector3 b)
        {
            return (b - a).magnitude;
        }

        /// <summary>
        /// Returns the index of the segment's start node. With cumulative distances [0,3,7], dist 5
        /// is not found, its complement gives insertion point 2, and the decrement returns 1, the
        /// segment from node 1 to node 2. Dist 3 is found at index 1 and becomes 0. Clamping keeps
        /// the result within the last segment.
        /// </summary>
        public static int SegmentAtDistance(List<PathNode> path, float dist)
        {
            dist = Mathf.Clamp(dist, 0, path.LastOrDefault()?.CumulativeDistance ?? float.PositiveInfinity);
            var res = path.BinarySearch(dist, PathNode.CompareDistance);
            if (res < 0) res = ~res;
            if (res > 0) res--;
            return res;
        }

        public virtual int SegmentAtDistance(float dist)
        {
            return SegmentAtDistance(Path, dist);
        }

        public virtual Vector3 PointAtDistance(float dist)
        {
            // With fewer than two nodes there is no segment, so the first node's position is
            // returned.
            if (Path.Count < 2) return Path[0].Position;
            var segment = SegmentAtDistance(dist);
            var a = Path[segment];
            var b = Path[segment + 1];
            var seg = b.CumulativeDistance - a.CumulativeDistance;
            // Fraction along the segment; for example, dist 5 on a segment from 3 to 7 gives 0.5.
            var d = (dist - a.CumulativeDistance) / seg;
            return Vector3.Lerp(a.Position, b.Position, d);
        }

        public virtual void Clear()
        {
            Path.Clear();
            Status = PathStatus.Unprocessed;
        }

        public virtual void Transform(Matrix4x4 mat)
        {
            Src = mat.MultiplyPoint(Src);
            Dst = mat.MultiplyPoint(Dst);
            for (var i = 0; i < Path.Count; i++)
            {
                var node = Path[i];
                node.Position = mat.MultiplyPoint(node.Position);
            }
        }

        public static void UpdatePathDistances(List<PathNode> path, System.Func<Vector3, Vector3, float> getDistance)
        {
            PathNode prev = null;
            if (path.Count > 0)
            {
                prev = path[0];
                prev.CumulativeDistance = Mathf.Max(prev.CumulativeDistance, 0);
            }

            foreach (var node in path)
            {
                // A negative distance marks an unset node, which is filled from the previous node;
                // non-negative values are kept. The first node was clamped to at least 0 above, so
                // it never needs filling.
                if (node.CumulativeDistance < 0)
                {
                    node.CumulativeDistance = getDistance(prev.Position, node.Position) + prev.CumulativeDistance;
                }

                prev = node;
            }
        }

        public void UpdatePathDistances()
        {
            UpdatePathDistances(Path, GetDistance);
        }
    }
}
