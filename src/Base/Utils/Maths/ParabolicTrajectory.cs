using UnityEngine;

namespace Base.Utils.Maths
{
    /// <summary>
    /// Arc from Src to Dst that rises above the straight line between them by HeightToLength times
    /// its length at the middle. A path that was extended past its target (clippedDstFactor above
    /// 1) keeps the arc of the original target and follows it further, falling past that target.
    /// Sampled by the distance travelled along the arc.
    /// </summary>
    public class ParabolicTrajectory : Trajectory
    {
        private const int LengthSegments = 32;

        private float _clippedDstFactor;

        public Vector3 Src { get; private set; }
        public Vector3 Dst { get; private set; }
        public float Height { get; private set; }
        public float Length { get; private set; }

        public Vector3 Delta => Dst - Src;

        public ParabolicTrajectory(Vector3 src, Vector3 dst, float heightToLength, float clippedDstFactor = 1f)
        {
            Set(src, dst, heightToLength, clippedDstFactor);
        }

        public void Set(Vector3 src, Vector3 dst, float heightToLength, float clippedDstFactor = 1f)
        {
            Src = src;
            Dst = dst;
            _clippedDstFactor = clippedDstFactor > 0f ? clippedDstFactor : 1f;
            Height = heightToLength * (dst - src).magnitude / _clippedDstFactor;
            float length = 0f;
            Vector3 prev = src;
            for (int i = 1; i <= LengthSegments; i++)
            {
                Vector3 next = GetPoint((float)i / LengthSegments);
                length += (next - prev).magnitude;
                prev = next;
            }
            Length = length;
        }

        public void Sample(float distance, out Vector3 point, out Vector3 direction)
        {
            float t = Length > 0f ? distance / Length : 0f;
            point = GetPoint(t);
            float u = t * _clippedDstFactor;
            direction = (Delta + Vector3.up * (4f * Height * _clippedDstFactor * (1f - 2f * u))).normalized;
        }

        /// <summary>
        /// The point of the arc between two of its points that lies farthest from the straight
        /// line joining them. On a parabola that is the point halfway between them in t.
        /// </summary>
        public Vector3 GetFarthestPointFromSegment(Vector3 p1, Vector3 p2)
        {
            return GetPoint((GetParameter(p1) + GetParameter(p2)) * 0.5f);
        }

        /// <summary>
        /// t runs from 0 at Src to 1 at Dst; u is the place on the original arc, which ends at 1.
        /// </summary>
        private Vector3 GetPoint(float t)
        {
            float u = t * _clippedDstFactor;
            return Src + Delta * t + Vector3.up * (4f * Height * u * (1f - u));
        }

        /// <summary>
        /// Finds t of a point on the arc from its ground position; a straight up or down arc uses
        /// the whole delta.
        /// </summary>
        private float GetParameter(Vector3 point)
        {
            Vector3 along = Delta;
            along.y = 0f;
            if (along.sqrMagnitude < 1E-06f)
            {
                along = Delta;
            }
            float sqrLength = along.sqrMagnitude;
            return sqrLength > 0f ? Vector3.Dot(point - Src, along) / sqrLength : 0f;
        }
    }
}
