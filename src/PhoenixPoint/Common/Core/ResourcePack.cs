/*
 * Collects resource amounts as a list of ResourceUnit values, kept to one entry per type when
 * filled through the unique-adding paths. AddUnique and Set both move the touched entry to the end
 * of the list, so list order follows the latest change rather than first insertion. Plain Add,
 * AddRange and the params constructor append without merging, so a pack can hold several units of
 * one type, and ByResourceType then sees only the first. The scaling operators copy each unit into
 * a new pack and leave the operand unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  [SerializeType]
  [System.Serializable]
  public class ResourcePack : IEnumerable, IEnumerable<ResourceUnit>
  {
    [UnityEngine.SerializeField]
    [SerializeMember]
    public List<ResourceUnit> Values = new List<ResourceUnit>();

    public ResourcePack()
    {
    }

    public ResourcePack(params ResourceUnit[] resources) => this.Values.AddRange((System.Collections.Generic.IEnumerable<ResourceUnit>) resources);

    /// <summary>
    /// With unique true (the default), duplicate types are merged by summing their amounts; with
    /// false, every input unit is kept as it is.
    /// </summary>
    public ResourcePack(IEnumerable<ResourceUnit> resources, bool unique = true)
    {
      if (unique)
        this.AddUniqueRange(resources);
      else
        this.Values.AddRange(resources);
    }

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.Values.GetEnumerator();

    public IEnumerator<ResourceUnit> GetEnumerator() => (IEnumerator<ResourceUnit>) this.Values.GetEnumerator();

    public void Add(ResourceUnit resource) => this.Values.Add(resource);

    /// <summary>
    /// Converts the tag def to its ResourceType through the shared game tags, then merges. Adding
    /// the same type with 5 and then 3 gives one unit of 8.
    /// </summary>
    public void Add(ResourceTypeTagDef resourceType, int amount) => this.AddUnique(new ResourceUnit(CommonHelpers.GetSharedGameTags().GetResourceType(resourceType), (float) amount));

    public void AddRange(IEnumerable<ResourceUnit> e) => this.Values.AddRange(e);

    /// <summary>
    /// The sum keeps the existing unit's Type, because ResourceUnit's + takes the left operand's
    /// type. Adding type A 3 to [A 5, B 2] gives [B 2, A 8].
    /// </summary>
    public void AddUnique(ResourceUnit resource)
    {
      for (int index = 0; index < this.Values.Count; ++index)
      {
        ResourceUnit existing = this.Values[index];
        if (existing.Type == resource.Type)
        {
          this.Values.RemoveAt(index);
          this.Values.Add(existing + resource);
          return;
        }
      }
      this.Values.Add(resource);
    }

    public void AddUniqueRange(IEnumerable<ResourceUnit> resources)
    {
      foreach (ResourceUnit resource in resources)
        this.AddUnique(resource);
    }

    /// <summary>
    /// Replaces the unit of the matching type. If no unit has that type, nothing is added and the
    /// pack is left unchanged.
    /// </summary>
    public void Set(ResourceUnit resource)
    {
      for (int index = 0; index < this.Values.Count; ++index)
      {
        if (this.Values[index].Type == resource.Type)
        {
          this.Values.RemoveAt(index);
          this.Values.Add(resource);
          break;
        }
      }
    }

    public void Clear() => this.Values.Clear();

    public ResourceUnit this[int key]
    {
      get => this.Values[key];
      set => this.Values[key] = value;
    }

    public int Count => this.Values.Count;

    /// <summary>
    /// True for an empty list, and also when every unit's Value is exactly 0, so a pack of zero
    /// amounts counts as empty even though Count is nonzero.
    /// </summary>
    public bool IsEmpty => !this.Values.Any<ResourceUnit>((Func<ResourceUnit, bool>) (p => (double) p.Value != 0.0));

    /// <summary>
    /// Returns the first unit of that type, or a zeroed ResourceUnit with Value 0 when none is
    /// present.
    /// </summary>
    public ResourceUnit ByResourceType(ResourceType type) => this.Values.FirstOrDefault<ResourceUnit>((Func<ResourceUnit, bool>) (p => p.Type == type));

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder("Resources: ");
      foreach (ResourceUnit resourceUnit in this.Values)
        stringBuilder.Append(resourceUnit.Type).Append(":").Append(resourceUnit.Value).Append(" ");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Add appends without merging, so duplicate types in the source stay duplicates. For example,
    /// [A 10, B 4] * 0.5 gives [A 5, B 2].
    /// </summary>
    public static ResourcePack operator *(ResourcePack v1, float v2)
    {
      ResourcePack resourcePack = new ResourcePack();
      resourcePack.Values.Capacity = v1.Count;
      for (int index = 0; index < v1.Count; ++index)
      {
        ResourceUnit resource = new ResourceUnit(v1[index]);
        resource.Value *= v2;
        resourcePack.Add(resource);
      }
      return resourcePack;
    }

    public static ResourcePack operator *(float v1, ResourcePack v2)
    {
      ResourcePack resourcePack = new ResourcePack();
      resourcePack.Values.Capacity = v2.Count;
      for (int index = 0; index < v2.Count; ++index)
      {
        ResourceUnit resource = new ResourceUnit(v2[index]);
        resource.Value *= v1;
        resourcePack.Add(resource);
      }
      return resourcePack;
    }

    /// <summary>
    /// Division by 0 follows float rules and gives infinities or NaN rather than throwing.
    /// </summary>
    public static ResourcePack operator /(ResourcePack v1, float v2)
    {
      ResourcePack resourcePack = new ResourcePack();
      resourcePack.Values.Capacity = v1.Count;
      for (int index = 0; index < v1.Count; ++index)
      {
        ResourceUnit resource = new ResourceUnit(v1[index]);
        resource.Value /= v2;
        resourcePack.Add(resource);
      }
      return resourcePack;
    }

    public static ResourcePack operator /(float v1, ResourcePack v2)
    {
      ResourcePack resourcePack = new ResourcePack();
      resourcePack.Values.Capacity = v2.Count;
      for (int index = 0; index < v2.Count; ++index)
      {
        ResourceUnit resource = new ResourceUnit(v2[index]);
        resource.Value /= v1;
        resourcePack.Add(resource);
      }
      return resourcePack;
    }
  }
}
