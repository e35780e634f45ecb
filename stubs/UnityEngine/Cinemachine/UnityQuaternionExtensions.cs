// Stand-in of the engine maker's Cinemachine.Utility quaternion helpers.
using UnityEngine;

namespace Cinemachine.Utility
{
    public static class UnityQuaternionExtensions
    {
        /// <summary>
        /// Interpolates from one rotation to another, turning around the reference up axis by the
        /// lerped angle, so a forward direction orbits around up; what is left of the rotation is
        /// slerped.
        /// </summary>
        public static Quaternion SlerpWithReferenceUp(this Quaternion qA, Quaternion qB, float t, Vector3 up)
        {
            t = Mathf.Clamp01(t);
            if (up.sqrMagnitude < UnityVectorExtensions.Epsilon)
            {
                return Quaternion.Slerp(qA, qB, t);
            }
            up.Normalize();
            Quaternion delta = qB * Quaternion.Inverse(qA);
            if (delta.w < 0f)
            {
                delta = new Quaternion(-delta.x, -delta.y, -delta.z, -delta.w);
            }
            // The part of the rotation around up (its twist), as an angle in -180..180 degrees.
            float twistAngle = 2f * Mathf.Atan2(Vector3.Dot(new Vector3(delta.x, delta.y, delta.z), up), delta.w) * Mathf.Rad2Deg;
            Quaternion twisted = Quaternion.AngleAxis(twistAngle, up) * qA;
            Quaternion swing = qB * Quaternion.Inverse(twisted);
            return Quaternion.Slerp(Quaternion.identity, swing, t) * Quaternion.AngleAxis(twistAngle * t, up) * qA;
        }
    }
}
