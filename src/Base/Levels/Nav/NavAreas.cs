/*
 * Wraps a uint bit mask that treats each bit as a navigation area. It offers set tests and bitwise
 * operators that return new values; None has no bits set and All has every bit set.
 */
namespace Base.Levels.Nav
{
    public struct NavAreas
    {
        public static NavAreas None = new NavAreas(0);
        public static NavAreas All = new NavAreas(uint.MaxValue);
        public uint AreaMask;

        public NavAreas(uint mask)
        {
            AreaMask = mask;
        }

        public uint GetBitMask()
        {
            return AreaMask;
        }

        public int GetAreaCount()
        {
            return AreaMask.CountSetBits();
        }

        /// <summary>
        /// True when every bit of other is also set here, so an empty other is contained in any
        /// value.
        /// </summary>
        public bool Contains(NavAreas other)
        {
            return (AreaMask & other.AreaMask) == other.AreaMask;
        }

        /// <summary>
        /// True when at least one bit is shared; for example, masks 0b0110 and 0b0011 intersect on
        /// 0b0010.
        /// </summary>
        public bool Intersects(NavAreas other)
        {
            return (AreaMask & other.AreaMask) > 0U;
        }

        public bool Empty => GetAreaCount() == 0;

        public bool SingleArea => GetAreaCount() == 1;

        public static NavAreas operator ~(NavAreas areas)
        {
            return new NavAreas(~areas.AreaMask);
        }

        public static NavAreas operator &(NavAreas a, NavAreas b)
        {
            return new NavAreas(a.AreaMask & b.AreaMask);
        }

        public static NavAreas operator |(NavAreas a, NavAreas b)
        {
            return new NavAreas(a.AreaMask | b.AreaMask);
        }
    }
}
