/*
 * Plain data holder with an input flag, offset, target position, field of view and InstantChase
 * flag.
 */
using UnityEngine;

namespace Base.Cameras
{
    public class GeoscapeCameraParams
    {
        public bool InputEnabled;
        public Vector3 Offset;
        public Vector3 TargetPosition;
        public float FOV;
        public bool InstantChase;
    }
}
