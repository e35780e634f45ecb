/*
 * Extension helpers that measure a path stored as PathPointInfo positions and sample points along
 * it. They convert between the geometric length along those points and the CumulativeDistance
 * stored on a parallel PathNode list. LerpInPoints finds the segment and the fraction within it
 * for a given length. Both conversions reuse that segment index on the other list, so they assume
 * point i and node i line up. The duration helpers add up the length of the clip on each point, as
 * looked up in AnimationInfos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Levels;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    using Path = System.Collections.Generic.List<PathPointInfo>;

    public static class PathExecUtil
    {
        /// <summary>
        /// Sums the straight-line distances between consecutive points up to toPoint; a negative
        /// toPoint means the whole path. For points (0,0,0), (3,0,4), (3,0,10) the full length is 5
        /// + 6 = 11, and toPoint 1 gives 5. An empty list or a single point gives 0.
        /// </summary>
        public static float GetLength(this Path points, int toPoint = -1)
        {
            toPoint = toPoint < 0 ? points.Count - 1 : toPoint;
            float length = 0f;
            for (int i = 1; i <= toPoint; i++)
                length += (points[i].Position - points[i - 1].Position).magnitude;
            return length;
        }

        public static float DistanceToLength(this List<PathNode> pathNodes, Path points, float distance)
        {
            // Fewer than two nodes means there is no segment to interpolate.
            if (pathNodes.Count <= 1)
            {
                return 0;
            }

            // Finds the node segment that contains distance and the fraction through it, then
            // applies that fraction to the matching point segment. With nodes at 0 and 10 and a
            // 5-unit point segment, distance 4 gives alpha 0.4, which adds 2 to the length up to
            // that segment.
            int segmentIndex = PathRequest.SegmentAtDistance(pathNodes, distance);
            float length = pathNodes[segmentIndex + 1].CumulativeDistance - pathNodes[segmentIndex].CumulativeDistance;
            // A zero-length node segment would divide by zero, so it is treated as lying at its
            // start.
            float timeAlpha = length > 0.00001f ? (distance - pathNodes[segmentIndex].CumulativeDistance) / length : 0;
            return GetLengthToPoint(points, segmentIndex) + timeAlpha * (points[segmentIndex + 1].Position - points[segmentIndex].Position).magnitude;
        }

        public static float LengthToDistance(this List<PathNode> pathNodes, Path points, float length)
        {
            if (pathNodes.Count <= 1)
            {
                return 0;
            }

            // This is the reverse mapping. The point segment and fraction found for length are
            // used to interpolate between the cumulative distances of the matching nodes.
            LerpInPoints(points, length, out int seg, out float ratio);
            // When length reaches or passes the path end, LerpInPoints reports the last point
            // index, which has no following node. The last real segment is used instead, taken at
            // its far end.
            if (seg == pathNodes.Count - 1)
            {
                seg--;
                ratio = 1;
            }
            return Mathf.LerpUnclamped(pathNodes[seg].CumulativeDistance, pathNodes[seg + 1].CumulativeDistance, ratio);
        }

        public static float GetLengthToPoint(this Path points, int index) => GetLength(points, index);

        public static float GetDistanceToPoint(this List<PathNode> nodes, int index) => nodes[index].CumulativeDistance;

        /// <summary>
        /// Returns the duration of the clip stored on that point, or 0 when no info exists for that
        /// clip on this animator.
        /// </summary>
        public static float GetSegDuration(Path points, int segment, Animator animator, AnimationInfos animInfos)
        {
            if (animInfos.GetAnimInfo(animator.gameObject, points[segment].Animation, out AnimInfo animInfo))
            {
                return animInfo.Duration;
            }
            return 0;
             
        }

        /// <summary>
        /// Adds the clip duration of every point, the first point included.
        /// </summary>
        public static float GetDuration(Path points, Animator animator, AnimationInfos animInfos)
        {
            float duration = 0;
            for (int i = 0; i < points.Count; i++)
                duration += GetSegDuration(points, i, animator, animInfos);
            return duration;
        }

        /// <summary>
        /// Walks the segments, adding up their lengths, until it reaches the one that contains
        /// distOnPath. It returns the interpolated position along with that segment's start index
        /// and fraction. For points (0,0,0), (4,0,0), (4,0,6) and distance 7: the first segment
        /// adds 4, the second ends at 10 ≥ 7, so seg is 1, ratio is 3/6 = 0.5 and the position is
        /// (4,0,3).
        /// </summary>
        public static Vector3 LerpInPoints(this Path points, float distOnPath, out int seg, out float ratioInSegment)
        {
            Vector3 pos = Vector3.zero;

            seg = 0;
            ratioInSegment = 0.0f;

            int point1Id = 0;
            int point2Id = 0;

            // An empty path returns the zero vector with seg 0 and ratio 0.
            if (points.Count == 0)
            {
                return pos; //invalid - no points;
            }
            // A distance of 0 or less gives seg 0 and ratio 0.
            if (distOnPath <= 0)
            {
                pos = points[0].Position;
                return pos; //negative dist invalid, but return position of first point
            }

            float totalPathDist = GetLength(points);
            // At or past the end, seg becomes the last point index and ratio stays 0.
            if (distOnPath >= totalPathDist)
            {
                seg = points.Count - 1;
                pos = points[seg].Position;
                return pos; //distance after the end return position of last point
            }

            float lenSum = 0.0f;
            for (int i = 1; i < points.Count; ++i)
            {
                point1Id = i - 1;
                point2Id = i;

                Vector3 p1 = points[point1Id].Position;
                Vector3 p2 = points[point2Id].Position;
                Vector3 dir = p2 - p1;
                float segLen = dir.magnitude;

                if (lenSum + segLen >= distOnPath)
                {
                    float distInSegment = distOnPath - lenSum;

                    seg = point1Id;
                    ratioInSegment = distInSegment / segLen;
                    pos = Vector3.Lerp(p1, p2, ratioInSegment);

                    return pos;
                }
                else
                {
                    lenSum += segLen;
                }
            }

            return pos;
        }
    }
}
