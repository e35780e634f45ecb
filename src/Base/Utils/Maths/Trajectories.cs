using UnityEngine;

namespace Base.Utils.Maths
{
    // Representation of some parametrized path. Generally there is no need for this structure to produce the trajectory - array of its position will suffice - but, if we
    // will use this structure for more meaningful computing, like damage distribution for shotgun blast, then it is probably nice to use a bit more flexible source of information.

    public interface Trajectory
    {
        // Length of the path.
        float Length { get; }

        // Function which samples trajectory with normalized position 0 - 1.
        void Sample(float distance, out Vector3 point, out Vector3 direction);
    }

    /// <summary>
    /// Mirrors Trajectory.Sample: the distance sampled at, plus the point and direction it
    /// produced.
    /// </summary>
    public struct TrajectoryPoint
    {
        public float Distance;
        public Vector3 Position;
        public Vector3 Direction;
    }
}
