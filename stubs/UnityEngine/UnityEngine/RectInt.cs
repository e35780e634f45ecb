// Stand-in of the Unity engine's RectInt: an axis-aligned 2D rectangle of integers, computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct RectInt : IEquatable<RectInt>
    {
        private int m_XMin;
        private int m_YMin;
        private int m_Width;
        private int m_Height;

        public RectInt(int xMin, int yMin, int width, int height)
        {
            m_XMin = xMin;
            m_YMin = yMin;
            m_Width = width;
            m_Height = height;
        }

        public RectInt(Vector2Int position, Vector2Int size) : this(position.x, position.y, size.x, size.y) { }

        public int x { get => m_XMin; set => m_XMin = value; }
        public int y { get => m_YMin; set => m_YMin = value; }
        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }

        public int xMin
        {
            get => Math.Min(m_XMin, m_XMin + m_Width);
            set { int oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; }
        }
        public int yMin
        {
            get => Math.Min(m_YMin, m_YMin + m_Height);
            set { int oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; }
        }
        public int xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
        public int yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }

        public Vector2Int min { get => new Vector2Int(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2Int max { get => new Vector2Int(xMax, yMax); set { xMax = value.x; yMax = value.y; } }

        public void SetMinMax(Vector2Int minPosition, Vector2Int maxPosition)
        {
            min = minPosition;
            max = maxPosition;
        }

        // Half-open: min is inside, max is not.

        public static bool operator ==(RectInt lhs, RectInt rhs) => lhs.Equals(rhs);
        public static bool operator !=(RectInt lhs, RectInt rhs) => !lhs.Equals(rhs);

        public bool Equals(RectInt other) => m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;
        public override bool Equals(object other) => other is RectInt r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
        public override string ToString() => "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";
    }
}
