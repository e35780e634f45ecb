using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    /// <summary>
    /// Holds a transform with a position and rotation so they can be restored later.
    /// </summary>
    public class TransformTrack
    {
        public Transform Transform;
        public Vector3 Position;
        public Quaternion Rotation;

        /// <summary>
        /// Stores a transform that can be restored
        /// </summary>
        public TransformTrack()
        {
        }
    }
}
