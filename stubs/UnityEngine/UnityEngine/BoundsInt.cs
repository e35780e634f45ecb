// Stand-in of the Unity engine's BoundsInt: an axis-aligned box of integer cells (position and size), computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        private Vector3Int m_Position;
        private Vector3Int m_Size;

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            m_Position = position;
            m_Size = size;
        }

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
            : this(new Vector3Int(xMin, yMin, zMin), new Vector3Int(sizeX, sizeY, sizeZ)) { }

        public Vector3Int position { get => m_Position; set => m_Position = value; }
        public Vector3Int size { get => m_Size; set => m_Size = value; }

        public int x { get => m_Position.x; set => m_Position.x = value; }
        public int y { get => m_Position.y; set => m_Position.y = value; }
        public int z { get => m_Position.z; set => m_Position.z = value; }

        public Vector3Int min
        {
            get => new Vector3Int(xMin, yMin, zMin);
            set { xMin = value.x; yMin = value.y; zMin = value.z; }
        }

        public Vector3Int max
        {
            get => new Vector3Int(xMax, yMax, zMax);
            set { xMax = value.x; yMax = value.y; zMax = value.z; }
        }

        public int xMin
        {
            get => Math.Min(m_Position.x, m_Position.x + m_Size.x);
            set { int oldMax = xMax; m_Position.x = value; m_Size.x = oldMax - m_Position.x; }
        }
        public int yMin
        {
            get => Math.Min(m_Position.y, m_Position.y + m_Size.y);
            set { int oldMax = yMax; m_Position.y = value; m_Size.y = oldMax - m_Position.y; }
        }
        public int zMin
        {
            get => Math.Min(m_Position.z, m_Position.z + m_Size.z);
            set { int oldMax = zMax; m_Position.z = value; m_Size.z = oldMax - m_Position.z; }
        }
        public int xMax
        {
            get => Math.Max(m_Position.x, m_Position.x + m_Size.x);
            set => m_Size.x = value - m_Position.x;
        }
        public int yMax
        {
            get => Math.Max(m_Position.y, m_Position.y + m_Size.y);
            set => m_Size.y = value - m_Position.y;
        }
        public int zMax
        {
            get => Math.Max(m_Position.z, m_Position.z + m_Size.z);
            set => m_Size.z = value - m_Position.z;
        }

        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition)
        {
            m_Position = minPosition;
            m_Size = maxPosition - minPosition;
        }

        // Shrinks this box to the part of it that lies within bounds.
        public void ClampToBounds(BoundsInt bounds)
        {
            // A box lying wholly outside bounds ends empty at its clamped max: box x -10, size 2
            // against bounds x 0, size 5 gives position -8, size 0. Unity instead clamps the
            // position into bounds and then caps the size, giving position 0, size 2.
            Vector3Int lo = Vector3Int.Max(min, bounds.min);
            Vector3Int hi = Vector3Int.Min(max, bounds.max);
            SetMinMax(Vector3Int.Min(lo, hi), hi);
        }

        // Half-open: min is inside, max is not.

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs) => lhs.m_Position == rhs.m_Position && lhs.m_Size == rhs.m_Size;
        public static bool operator !=(BoundsInt lhs, BoundsInt rhs) => !(lhs == rhs);

        public bool Equals(BoundsInt other) => this == other;
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Position, m_Size);
        public override string ToString() => "Position: " + m_Position + ", Size: " + m_Size;
    }
}
