using UnityEngine;
using Base.Core;

namespace Base.Cameras
{
    // The camera docking station - positioned, orientation and FOV are shared properties
    public class FixedCamera : CameraBehavior
    {
        public float FOV = 80;

        public Vector3 Position;
        public Vector3 OrientationAngles;

        protected override CameraParams DefaultCameraAnimation(TimeUnit time)
        {
            return new CameraParams
            {
                Position = Position,
                Rotation = Quaternion.Euler(OrientationAngles),
                FOV = FOV
            };
        }

        public override bool HandleHint(CameraHint hint, object param)
        {
            if (hint == CameraHint.Transform)
            {
                Transform t = (Transform) param;
                Position = t.position;
                // Takes the angles of t itself, matching the position which also
                // comes from t.
                OrientationAngles = t.eulerAngles;
                return true;
            }
            if (hint == CameraHint.FieldOfView)
            {
                // The param must be a boxed float; other numeric types throw on unboxing.
                FOV = (float) param;
                return true;
            }
            return false;
        }
    }
}
