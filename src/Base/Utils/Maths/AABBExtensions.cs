/*
 * Converts Unity bounds to an AABB from their min and max corners.
 */
using UnityEngine;

namespace Base.Utils.Maths
{
    public static class AABBExtensions
    {
        public static AABB ToAABB(this Bounds bounds) => new AABB(bounds.min, bounds.max);
    }
}
