using UnityEngine;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// A point on a sphere with the rotation that stands an object upright there: the rotation
    /// turns the up axis onto the direction from the sphere's center to the point, then turns the
    /// object about that direction by the heading.
    /// </summary>
    public struct SpherePos
    {
        public Vector3 Position;

        public Quaternion Rotation;

        /// <summary>
        /// headingDegrees turns the object about the surface normal; NaN leaves it unturned.
        /// </summary>
        public static SpherePos FromPos(Vector3 center, Vector3 position, float headingDegrees)
        {
            Vector3 normal = (position - center).normalized;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal);
            if (!float.IsNaN(headingDegrees))
            {
                rotation = Quaternion.AngleAxis(headingDegrees, normal) * rotation;
            }
            return new SpherePos
            {
                Position = position,
                Rotation = rotation
            };
        }
    }
}
