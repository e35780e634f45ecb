/*
 * A serializable right circular cone, given by its tip, a unit forward axis, a height and a base
 * radius. Contains projects a point onto the axis. It then compares the point's perpendicular
 * distance with a radius that grows linearly from zero at the tip to Radius at the base. The
 * spread angle is the half-angle atan(Radius / Height), in radians. Right and Up are built from
 * world up to give a basis across Forward, which GetAABB uses.
 */
using Base.Serialization.General;
using UnityEngine;
using UnityEngine.Serialization;
#pragma warning disable IDE0044
#pragma warning disable CS0414
namespace Base.Utils.Maths
{
    [SerializeType]
    public struct Cone
    {
        [SerializeMember]
        public Vector3 Tip;
        [SerializeMember]
        public float Height;
        [SerializeMember]
        public float Radius;
        [SerializeMember]
        private Vector3 _forward;

        /// <summary>
        /// The setter normalizes, so the dot product in Contains is a true distance along the axis.
        /// </summary>
        public Vector3 Forward { get => _forward; set => _forward = value.normalized; }
        /// <summary>
        /// When Forward is parallel to world up, the cross product is zero and normalized yields
        /// zero. Right and Up then vanish, and GetAABB spans only the tip and base center.
        /// </summary>
        public Vector3 Right => Vector3.Cross(Vector3.up, Forward).normalized;
        public Vector3 Up => Vector3.Cross(-Right, Forward).normalized;

        public Vector3 BaseCenter => Tip + Forward * Height;

        public bool Contains(Vector3 point)
        {
            var delta = point - Tip;
            var dp = Vector3.Dot(delta, Forward);
            if (dp < 0 || dp > Height)
            {
                return false;
            }
            var centerPoint = dp * Forward;
            var dist = (delta - centerPoint).magnitude;
            var radiusAtPoint = GetRadiusAtDistance(dp);
            return dist <= radiusAtPoint;
        }
        /// <summary>
        /// The radius is linear in distance: with Height 10 and Radius 2, a distance of 5 gives
        /// radius 1.
        /// </summary>
        public float GetRadiusAtDistance(float distance) => distance * Radius / Height;
        public float GetSpreadAngle()
        {
            return Mathf.Atan(Radius / Height);
        }
        public void SetSpreadAngle(float angle)
        {
            // This is the inverse of GetSpreadAngle: with Height 4 and angle π/4, Radius becomes
            // 4.
            Radius = Height * Mathf.Tan(angle);
        }
        public Bounds GetAABB()
        {
            // The box spans the tip and four base-rim points, one each along ±Up and ±Right.
            var p0 = BaseCenter + Up * Radius;
            var p1 = BaseCenter - Up * Radius;
            var p2 = BaseCenter + Right * Radius;
            var p3 = BaseCenter - Right * Radius;
            var p4 = Tip;

            var minX = Mathf.Min(new[] { p0.x, p1.x, p2.x, p3.x, p4.x });
            var maxX = Mathf.Max(new[] { p0.x, p1.x, p2.x, p3.x, p4.x });

            var minY = Mathf.Min(new[] { p0.y, p1.y, p2.y, p3.y, p4.y });
            var maxY = Mathf.Max(new[] { p0.y, p1.y, p2.y, p3.y, p4.y });

            var minZ = Mathf.Min(new[] { p0.z, p1.z, p2.z, p3.z, p4.z });
            var maxZ = Mathf.Max(new[] { p0.z, p1.z, p2.z, p3.z, p4.z });

            return new Bounds() { min = new Vector3(minX, minY, minZ), max = new Vector3(maxX, maxY, maxZ) };
        }
        public override string ToString()
        {
            return $"Cone: T:{Tip}; H:{Height}; R:{Radius}; F:{_forward}";
        }
    }
}
