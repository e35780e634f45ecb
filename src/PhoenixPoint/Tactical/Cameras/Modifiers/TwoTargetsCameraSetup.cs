using Base.Cameras;
using UnityEngine;

namespace PhoenixPoint.Tactical.Cameras.Modifiers
{
    /// <summary>
    /// Places a camera with no roll, looking down by Tilt, so that the first target appears at
    /// viewport point P1 and the second at P2. The results are coordinates in the frame that
    /// CoordinateSystem.CreateCoordinateSystemFromVector builds on the line from the first target
    /// to the second, with the first target as origin, so they hold for any distance between them.
    /// </summary>
    public class TwoTargetsCameraSetup
    {
        private readonly Vector2 _p1;
        private readonly Vector2 _p2;

        /// <summary>Vertical field of view, in degrees.</summary>
        public float FOVDegrees = 60f;
        public float Aspect = 16f / 9f;
        /// <summary>Downward tilt, in radians.</summary>
        public float Tilt;

        public TwoTargetsCameraSetup(Vector2 p1, Vector2 p2)
        {
            _p1 = p1;
            _p2 = p2;
        }

        public Vector3 CamPositionCoordinates
        {
            get
            {
                Solve(out Vector3 position, out _);
                return ToFrame(position);
            }
        }

        public Vector3 CamTargetCoordinates
        {
            get
            {
                Solve(out _, out Vector3 lookAt);
                return ToFrame(lookAt);
            }
        }

        public void GetRefPoints(Transform target1, Transform target2, out Vector3 p1, out Vector3 p2)
        {
            p1 = target1.position;
            p2 = target2.position;
        }

        /// <summary>
        /// Solves with the first target at the origin and the second at (1,0,0). Each target lies
        /// along its viewing direction w from the camera, at distances l1 and l2; the two
        /// differ by a horizontal unit vector, which fixes l1, l2 and then the heading. When both
        /// directions are level, or on either side of the horizon, the distances are taken equal.
        /// </summary>
        private void Solve(out Vector3 position, out Vector3 lookAt)
        {
            Quaternion pitch = Quaternion.Euler(Tilt * Mathf.Rad2Deg, 0f, 0f);
            Vector3 w1 = pitch * ViewDirection(_p1);
            Vector3 w2 = pitch * ViewDirection(_p2);
            float l1 = 1f;
            float l2 = 1f;
            if (w1.y * w2.y > 1E-06f)
            {
                l1 = w2.y / w1.y;
            }
            Vector3 between = w2 * l2 - w1 * l1;
            between.y = 0f;
            float scale = between.magnitude > 1E-06f ? 1f / between.magnitude : 1f;
            l1 *= scale;
            l2 *= scale;
            float heading = 90f - Mathf.Atan2(between.x, between.z) * Mathf.Rad2Deg;
            Quaternion yaw = Quaternion.Euler(0f, heading, 0f);
            position = -(yaw * w1) * l1;
            lookAt = position + yaw * pitch * Vector3.forward * ((l1 + l2) * 0.5f);
        }

        private Vector3 ViewDirection(Vector2 viewport)
        {
            float tanHalfFov = Mathf.Tan(FOVDegrees * 0.5f * Mathf.Deg2Rad);
            return new Vector3((viewport.x * 2f - 1f) * tanHalfFov * Aspect, (viewport.y * 2f - 1f) * tanHalfFov, 1f).normalized;
        }

        private static Vector3 ToFrame(Vector3 point)
        {
            return CoordinateSystem.CreateCoordinateSystemFromVector(Vector3.right).GetPointCoordinates(point, Vector3.zero);
        }
    }
}
