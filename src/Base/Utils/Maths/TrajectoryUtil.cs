using System;
using UnityEngine;

namespace Base.Utils.Maths
{
    public static class TrajectoryUtil
    {
        /// <summary>
        /// Walks the trajectory from its start in steps of the given length, up to its end or to
        /// maxDistance, whichever comes first, and hands each pair of neighbouring points to
        /// segment. The last step is shortened to land on the end. Stops as soon as segment
        /// returns false.
        /// </summary>
        public static void Trace(Trajectory trajectory, float step, Func<TrajectoryPoint, TrajectoryPoint, bool> segment, float maxDistance = float.PositiveInfinity)
        {
            float end = Mathf.Min(trajectory.Length, maxDistance);
            TrajectoryPoint previous = Sample(trajectory, 0f);
            if (step <= 0f)
            {
                step = end;
            }
            while (previous.Distance < end)
            {
                TrajectoryPoint next = Sample(trajectory, Mathf.Min(previous.Distance + step, end));
                if (!segment(previous, next))
                {
                    return;
                }
                previous = next;
            }
        }

        private static TrajectoryPoint Sample(Trajectory trajectory, float distance)
        {
            trajectory.Sample(distance, out Vector3 position, out Vector3 direction);
            return new TrajectoryPoint { Distance = distance, Position = position, Direction = direction };
        }
    }
}
