/*
 * Pairs a resource type with a float amount. Ordering, hashing, Equals and the comparison
 * operators all look only at Value. Each arithmetic operator builds a new unit that takes its Type
 * from the ResourceUnit operand (the left one when both operands are units) and does not check the
 * other operand's type.
 */
using System;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  [SerializeType(Embedded = true)]
  [Serializable]
  public struct ResourceUnit : IComparable<ResourceUnit>
  {
    [SerializeMember]
    public ResourceType Type;
    [SerializeMember]
    public float Value;

    /// <summary>
    /// Mathf.RoundToInt rounds halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public int RoundedValue => Mathf.RoundToInt(this.Value);

    public ResourceUnit(ResourceType type = ResourceType.None, float value = 0.0f)
    {
      this.Type = type;
      this.Value = value;
    }

    public ResourceUnit(ResourceUnit resource)
    {
      this.Type = resource.Type;
      this.Value = resource.Value;
    }

    public int CompareTo(ResourceUnit other) => this.Value.CompareTo(other.Value);

    public override bool Equals(object otherObj)
    {
      // Unboxing throws when otherObj is null or is not a ResourceUnit.
      ResourceUnit resourceUnit = (ResourceUnit) otherObj;
      return (double) this.Value == (double) resourceUnit.Value;
    }

    public override int GetHashCode() => this.Value.GetHashCode();

    public static bool operator <(ResourceUnit v1, ResourceUnit v2) => v1.CompareTo(v2) < 0;

    public static bool operator >(ResourceUnit v1, ResourceUnit v2) => v1.CompareTo(v2) > 0;

    public static bool operator <=(ResourceUnit v1, ResourceUnit v2) => v1.CompareTo(v2) <= 0;

    public static bool operator >=(ResourceUnit v1, ResourceUnit v2) => v1.CompareTo(v2) >= 0;

    public static bool operator ==(ResourceUnit v1, ResourceUnit v2) => (double) v1.Value == (double) v2.Value;

    public static bool operator !=(ResourceUnit v1, ResourceUnit v2) => (double) v1.Value != (double) v2.Value;

    /// <summary>
    /// Keeps v1's type, so type A 5 plus type B 3 gives type A 8. ResourcePack.AddUnique calls this
    /// only after matching the types.
    /// </summary>
    public static ResourceUnit operator +(ResourceUnit v1, ResourceUnit v2) => new ResourceUnit(v1.Type, v1.Value + v2.Value);

    public static ResourceUnit operator -(ResourceUnit v1, ResourceUnit v2) => new ResourceUnit(v1.Type, v1.Value - v2.Value);

    public static ResourceUnit operator *(ResourceUnit v1, ResourceUnit v2) => new ResourceUnit(v1.Type, v1.Value * v2.Value);

    public static ResourceUnit operator /(ResourceUnit v1, ResourceUnit v2) => new ResourceUnit(v1.Type, v1.Value / v2.Value);

    public static ResourceUnit operator *(ResourceUnit v1, float v2) => new ResourceUnit(v1.Type, v1.Value * v2);

    public static ResourceUnit operator *(float v1, ResourceUnit v2) => new ResourceUnit(v2.Type, v1 * v2.Value);

    public static ResourceUnit operator /(ResourceUnit v1, float v2) => new ResourceUnit(v1.Type, v1.Value / v2);

    public static ResourceUnit operator /(float v1, ResourceUnit v2) => new ResourceUnit(v2.Type, v1 / v2.Value);
  }
}
