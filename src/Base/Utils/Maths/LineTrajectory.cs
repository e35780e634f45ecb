using UnityEngine;

namespace Base.Utils.Maths
{
    /// <summary>
    /// Straight path from Src to Dst, sampled by the distance travelled from Src.
    /// </summary>
    public class LineTrajectory : Trajectory
    {
        public Vector3 Src;
        public Vector3 Dst;

        public float Length => (Dst - Src).magnitude;

        public void Sample(float distance, out Vector3 point, out Vector3 direction)
        {
            direction = (Dst - Src).normalized;
            point = Src + direction * distance;
        }
    }
}
