using System;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Utils.Maths
{
  /// <summary>
  /// Represents arbitrary Axis-Aligned Bounding Box.<br/>
  /// Unlike Bounds struct this correctly supports empty bounding box concept via <see cref="IsEmpty"/> and <see cref="SetEmpty"/> methods and empty initializer
  /// <br/><br/>
  /// Many methods follow basic point-or-AABB-X convention like Expand/Translate/AlignToMultiple/Expanded/Translated/AlignedToMultiple,<br/> that is,
  /// methods that don't modify instance and return a modified box start with 'ed' suffix
  /// </summary>
  [Serializable]
  [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
  public struct AABB : IEquatable<AABB>
  {
    /// <summary>Minimum point of the box</summary>
    public Vector3 Min;

    /// <summary>Maximum point of the box</summary>
    public Vector3 Max;

    /// <summary>Box center that can be thought of as an average of Min and Max points</summary>
    public Vector3 Center
    {
      // For an empty box this gives NaN per component, since positive and negative infinity are
      // added.
      get { return (Min + Max) * 0.5f; }
    }

    /// <summary>Box extents that is half of its size (that is the distance between <see cref="Max"/> and <see cref="Min"/>) </summary>
    public Vector3 Extents
    {
      get { return Size * 0.5f; }
    }

    /// <summary>Box size that is equal to difference between <see cref="Max"/> and <see cref="Min"/></summary>
    public Vector3 Size
    {
      // For an empty box this is negative infinity per component.
      get { return Max - Min; }
    }
    
    /// <summary>Whether the box is empty (with Min and Max values being invalid)</summary>
    public bool IsEmpty
    {
      get {  return !Utl.LessOrEqual(Min, Max); }
    }

    /// <summary>Creates a new box from minumum and maximum points</summary>
    public AABB(Vector3 min, Vector3 max)
    {
      Min = min;
      Max = max;
    }

    /// <summary>Marks a box as empty with invalid Min and Max values</summary>
    public void SetEmpty()
    {
      // Infinities make the first Encapsulate or union take the other operand's values exactly:
      // Vector3.Min(+inf, p) is p.
      Min = Vector3.positiveInfinity;
      Max = Vector3.negativeInfinity;
    }

    /// <summary>Creates an empty box (with Min and Max values being invalid)</summary>
    public static AABB Empty()
    {
      return new AABB(Vector3.positiveInfinity, Vector3.negativeInfinity);
    }

    /// <summary>Translates box with a given vector</summary>
    public void Translate(Vector3 delta)
    {
      Min += delta;
      Max += delta;
    }

    /// <summary>Returns a copy of a box translated with a given vector (that is, unchanged)</summary>
    public AABB Translated(Vector3 delta)
    {
      return new AABB(Min + delta, Max + delta);
    }
    
    /// <summary>Expands (or, for negative values, shrinks) a box in all directions by given values</summary>
    public void Expand(Vector3 delta)
    {
      Min -= delta;
      Max += delta;
    }

    /// <summary>Returns a copy of a box that is expanded (or, for negative values, shrinked) in all directions by given values (that is, unchanged)</summary>
    public AABB Expanded(Vector3 delta)
    {
      return new AABB(Min - delta, Max + delta);
    }

    /// <summary>Aligns box in all directions to a multiple of a given value, expanding it in process</summary>
    public void AlignToMultiple(Vector3 multipleOf)
    {
      // for min use floor, for max use ceil
      Min = Utl.FloorToMultiple(Min, multipleOf);
      Max = Utl.CeilToMultiple(Max, multipleOf);
    }
    
    /// <summary>Returns a copy of a box that is aligned in all directions to a multiple of a given value, that is, expanded in process (with original box unchanged)</summary>
    public AABB AlignedToMultiple(Vector3 multipleOf)
    {
      return new AABB(
        Utl.FloorToMultiple(Min, multipleOf),
        Utl.CeilToMultiple(Max, multipleOf));
    }

    /// <summary>Whether the box contains a point (with boundary points inclusive)</summary>
    public bool Contains(Vector3 p)
    {
      return Utl.LessOrEqual(Min, p) && Utl.LessOrEqual(p, Max);
    }
    
    /// <summary>Whether the box contains another box (with boundary edges inclusive), or if the specified box is empty</summary>
    public bool Contains(AABB b)
    {
      // The IsEmpty check is needed because an empty box's infinite Min and Max fail the bounds
      // test.
      return (Utl.LessOrEqual(Min, b.Min) && Utl.LessOrEqual(b.Max, Max)) || b.IsEmpty;
    }

    /// <summary>Creates a union of two boxes (that is, a box that is a bounding box for both of these boxes</summary>
    public AABB GetUnion(AABB b)
    {
      // Union with an empty box returns the other box unchanged, and a union of two empty boxes
      // stays empty.
      return new AABB(Vector3.Min(Min, b.Min), Vector3.Max(Max, b.Max));
    }
    
    /// <summary>Creates an union of two boxes at once ot slightly reduce typing effort (that is, a box that is a bounding box for both of these boxes)</summary>
    public static AABB GetUnion(AABB a, AABB b)
    {
      return a.GetUnion(b);
    }
    
    /// <summary>Creates an intersection of two boxes (that is, a box where min and max points are the respective min and max of boxes)</summary>
    public AABB GetIntersection(AABB b)
    {
      // Boxes that do not overlap give Min above Max on some axis: x ranges [0,1] and [2,3] give
      // [2,1].
      return new AABB(Vector3.Max(Min, b.Min), Vector3.Min(Max, b.Max));
    }
    
    /// <summary>Creates an intersection of two boxes at once ot slightly reduce typing effort</summary>
    public AABB GetIntersection(AABB a, AABB b)
    {
      return a.GetIntersection(b);
    }

    /// <summary>Expands (if needed) a box to contain the given point </summary>
    public void Encapsulate(Vector3 p)
    {
      // On an empty box this yields a zero-size box at p.
      Min = Vector3.Min(Min, p);
      Max = Vector3.Max(Max, p);
    }

    /// <summary>Expands (if needed) a box to be the union the specified box (that is, it will become a box that is a bounding box for both specified and this boxes)</summary>
    public void Encapsulate(AABB b)
    {
      Min = Vector3.Min(Min, b.Min);
      Max = Vector3.Max(Max, b.Max);
    }

    /// <summary>Returns a box corner at specified index 0 - 7 (following bitmask convention)</summary>
    public Vector3 GetCorner(int index)
    {
      var result = Vector3.zero;
      for (int i = 0; i < 3; i++)
      {
        // 0th corner will be 0,0,0 x,y,z combination of min and max, 1st 1,0,0, 2nd 0,1,0 etc (like in the binary bitmask number 001, 010, 100 etc)
        result[i] = ((index >> i + 0) & 0x1) == 0 ? Min[i] : Max[i];
      }

      return result;
    }

    /// <summary>
    /// Given a line defined by two points returns its intersection in terms of normalized offset <br/>
    /// (that is, Vector3.Lerp(p0, p1, t0)) and (Vector3.Lerp(p0, p1, t1)) present pairs of points in which line intersects this box<br/><br/>
    /// The 't' values are not bounded to extent of the line though and can be negative or greater than one.<br/>
    /// Due to the fact that the box is convex, the line either doens't intersect it or intersects in a contigious interval [t0, t1] with t0 &lt;= t1
    /// </summary>
    public bool IntersectLine(Vector3 p0, Vector3 p1, out float t0, out float t1)
    {
      // Starts from the whole infinite line and narrows it to the overlap of the three axis slabs.
      t0 = float.NegativeInfinity;
      t1 = float.PositiveInfinity;
      Vector3 d = p1 - p0;

      // works pretty similar to (faster) ray-box intersection, but has to possibility to handle both signs of the length (we pass along a line, in both directions)
      for (int i = 0; i < 3; i++)
      {
        // Near-zero direction components are skipped to avoid dividing by them, once p0 is known to
        // lie within that axis slab. If p0 equals p1 and lies in the box, every axis is skipped, so
        // the result is true with infinite t values.
        if (Utl.IsZero(d[i], epsilon:1e-5f))
        {
          if (p0[i] < Min[i] || p0[i] > Max[i])
          {
            // An empty interval, t0 above t1, for callers that read the t values.
            t0 = float.PositiveInfinity;
            t1 = float.NegativeInfinity;
            return false;
          }
          continue;
        }

        // Example: Min.x 0, Max.x 10, p0.x -5, d.x 5 give t0i 1 and t1i 3.
        float t0i = (Min[i] - p0[i])/d[i];
        float t1i = (Max[i] - p0[i])/d[i];

        // A negative direction component gives the far plane first, so the pair is swapped to keep
        // t0i no greater than t1i.
        if (t0i > t1i)
          Global.Swap(ref t0i, ref t1i);

        t0 = Mathf.Max(t0, t0i);
        t1 = Mathf.Min(t1, t1i);
      }

      // Equal values mean the line only touches the box, and that still counts as a hit.
      return t0 <= t1;
    }

    /// <summary>Converts an AABB to an instance of Unity Bounds struct</summary>
    public Bounds ToBounds()
    {
      return new Bounds(Center, Size);
    }
    
    /// <summary>Creates a string representation of a box (min and max values)</summary>
    public override string ToString()
    {
      return string.Format("AABB min: {0} max: {1}", Min, Max);
    }
    
    /// <summary>Creates a new box from minumum and maximum points</summary>
    public static AABB FromMinMax(Vector3 min, Vector3 max)
    {
      return new AABB(min, max);
    }

    /// <summary>Creates a new box from a center point and extents</summary>
    public static AABB FromCenterExtents(Vector3 center, Vector3 ext)
    {
      return new AABB(center - ext, center + ext);
    }

    /// <summary>Creates a new box from a center point and size</summary>
    public static AABB FromCenterSize(Vector3 center, Vector3 size)
    {
      return AABB.FromCenterExtents(center, size*0.5f);
    }

    public static bool operator ==(AABB a, AABB b)
    {
      return a.Equals(b);
    }

    public static bool operator !=(AABB a, AABB b)
    {
      return !(a == b);
    }

    public bool Equals(AABB other)
    {
      // Vector3.Equals compares components exactly, unlike Unity's approximate == on vectors.
      return Min.Equals(other.Min) && Max.Equals(other.Max);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;

      return obj is AABB && Equals((AABB) obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // The hash mixes the same two fields Equals compares, so equal boxes hash alike.
        return (Min.GetHashCode() * 397) ^ Max.GetHashCode();
      }
    }
  }
}
