/*
 * Wraps one Vector3 with exact, component-by-component equality and a matching hash, so it can
 * serve as a dictionary or set key. Unlike Unity's Vector3 equality operator, the comparison has
 * no tolerance.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// A position on the globe's surface. Two positions are equal only when their world positions
    /// are exactly equal.
    /// </summary>
    public struct GlobePos : IEquatable<GlobePos>
    {
        public readonly Vector3 WorldPosition;

        public GlobePos(Vector3 worldPosition)
        {
            WorldPosition = worldPosition;
        }

        public bool Equals(GlobePos other)
        {
            return WorldPosition.x == other.WorldPosition.x && WorldPosition.y == other.WorldPosition.y && WorldPosition.z == other.WorldPosition.z;
        }

        public override bool Equals(object obj)
        {
            return obj is GlobePos && Equals((GlobePos)obj);
        }

        public override int GetHashCode()
        {
            // The shifts on y and z keep matching components from cancelling: without them, (3, 3,
            // 0) would XOR down to the z hash alone.
            return WorldPosition.x.GetHashCode() ^ (WorldPosition.y.GetHashCode() << 2) ^ (WorldPosition.z.GetHashCode() >> 2);
        }

        public static bool operator ==(GlobePos a, GlobePos b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(GlobePos a, GlobePos b)
        {
            return !a.Equals(b);
        }
    }
}
