// Stand-in of the engine maker's Cinemachine CameraState and LensSettings: where a virtual camera puts the camera, and with which lens.
using UnityEngine;

namespace Cinemachine
{
    public struct CameraState
    {
        public LensSettings Lens { get; set; }
        public Vector3 RawPosition { get; set; }
        public Quaternion RawOrientation { get; set; }
        public Vector3 PositionCorrection { get; set; }
        public Quaternion OrientationCorrection { get; set; }
        public Vector3 FinalPosition => RawPosition + PositionCorrection;
        public Quaternion FinalOrientation => RawOrientation * OrientationCorrection;
    }

    public struct LensSettings
    {
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, NearClipPlane = 0.1f, FarClipPlane = 5000f, OrthographicSize = 10f, Aspect = 16f / 9f };

        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;
        public float Aspect { get; set; }
    }
}
