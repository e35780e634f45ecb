// Stand-in of the engine maker's Cinemachine CameraState and LensSettings: where a virtual camera puts the camera, and with which lens.
using UnityEngine;

namespace Cinemachine
{
    public struct CameraState
    {
        public LensSettings Lens { get; set; }
        public Vector3 FinalPosition { get; set; }
        public Quaternion FinalOrientation { get; set; }
    }

    public struct LensSettings
    {
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, NearClipPlane = 0.1f, FarClipPlane = 5000f, Aspect = 16f / 9f };

        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Aspect { get; set; }
    }
}
