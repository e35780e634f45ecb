using UnityEngine;

namespace Base.Utils.Maths
{
    /// <summary>
    /// Path of a hit that needs no flight, such as a melee blow: the straight line from Source to
    /// Destination.
    /// </summary>
    public class InstantTrajectory : Trajectory
    {
        public Vector3 Source;
        public Vector3 Destination;

        public float Length => (Destination - Source).magnitude;

        public void Sample(float distance, out Vector3 point, out Vector3 direction)
        {
            direction = (Destination - Source).normalized;
            point = Source + direction * distance;
        }
    }
}
