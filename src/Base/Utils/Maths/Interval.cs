using System;
using UnityEngine;

namespace Base.Utils.Maths
{
  public struct Interval : IComparable<Interval>
  {
    ///<summary>Represents an empty interval [Inf .. -Inf]</summary>
    public static Interval Empty = new Interval(float.PositiveInfinity, float.NegativeInfinity);
    ///<summary>Represents the interval covering everything [-Inf .. Inf]</summary>
    public static Interval All = new Interval(float.NegativeInfinity, float.PositiveInfinity);
    
    ///<summary>Coordinate of interval's starting point</summary>
    public float Min;
    ///<summary>Coordinate of interval's ending point</summary>
    public float Max;

    ///<summary>Whether interval is degenerate, for example [5..2]</summary>
    public bool IsEmpty
    {
      // The comparison is strict, so Max equal to Min is a single point of length zero, not empty.
      get { return Max < Min; }
    }

    ///<summary>Interval's length (the difference between Max and Min points)</summary>
    public float Length
    {
      // Negative for empty intervals; Empty gives negative infinity.
      get { return Max - Min; }
    }
    
    public Interval(float min, float max)
    {
      Min = min;
      Max = max;
    }
    
    /// <summary>Returns the intersection of two given interval (which might be empty)</summary>
    public static Interval GetIntersection(Interval x, Interval y)
    {
      // Disjoint inputs give Max below Min: [0,2] and [5,8] give [5,2].
      return new Interval(Mathf.Max(x.Min, y.Min), Mathf.Min(x.Max, y.Max));
    }

    /// <summary>Whether two intervals have something in common</summary>
    public static bool AreIntersecting(Interval x, Interval y)
    {
      // Touching ends count: [0,2] and [2,4] share the point 2.
      return !GetIntersection(x, y).IsEmpty;
    }

    /// <summary>Returns an interval resulting from a union of other two intervals</summary>
    public static Interval Union(Interval x, Interval y)
    {
      return new Interval(Mathf.Min(x.Min, y.Min), Mathf.Max(x.Max, y.Max));
    }

    /// <summary>
    /// Compares two intervals based by starting point (Min function value), just like standard C# Min comparer would do<br/><br/>
    /// Note that sorting intervals with this comparer would have no effect if intervals are nested
    /// </summary>
    public int CompareTo(Interval other)
    {
      // Only Min is compared, so intervals with equal Min compare as equal whatever their Max.
      return Min.CompareTo(other.Min);
    }
  }
}
