/*
 * Serializable offset settings that hold data only: orbit radius, angle and weight, pivot offset,
 * padding values, distance and field of view.
 */
using UnityEngine;

namespace Base.Cameras
{
    [System.Serializable]
    public class OffsetProps
    {
        /// <summary>
        /// The Range limits apply only to inspector sliders; values assigned from code are not
        /// clamped.
        /// </summary>
        [Range(0, 10)] public float OrbitRadius = 0f;
        [Range(-180, 180)] public float Degrees = 0f;
        [Range(0, 1)] public float Weight = 0f;
        public Vector3 PivotOffset = Vector3.zero;
        [Header("Padding properties:")] public bool UsePadding = false;
        public bool BackSide = false;
        public float ActorPadding = 0f;
        public float TargetPadding = 0f;
        public float FOV = 0f;
        public float Distance = 0f;

        public float TargetAngleOffset = 0.5f;
        public bool UsePosition = true;
    }
}
