/*
 * Collects a faction's resource output as one entry per OperationReason, each holding a
 * ResourcePack. The SetOutput overloads replace an entry's contents as a whole and remove the
 * entry when the result is empty, so Entries holds only non-empty outputs. Totals are computed
 * from the entries on demand, and Apply credits each entry to a Wallet under its own reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
  public class FactionResourceOutput
  {
    /// <summary>
    /// Keyed by reason, so setting output for a reason that is already present overwrites it
    /// instead of adding to it.
    /// </summary>
    private Dictionary<OperationReason, FactionResourceOutput.ResourceOutputEntry> _entries = new Dictionary<OperationReason, FactionResourceOutput.ResourceOutputEntry>();

    public IEnumerable<FactionResourceOutput.ResourceOutputEntry> Entries => (IEnumerable<FactionResourceOutput.ResourceOutputEntry>) this._entries.Values;

    public IEnumerable<FactionResourceOutput.ResourceOutputEntry> GetEntriesForResource(
      ResourceType resource)
    {
      // Returns only entries whose amount of this resource is non-zero.
      return this._entries.Values.Where<FactionResourceOutput.ResourceOutputEntry>((Func<FactionResourceOutput.ResourceOutputEntry, bool>) (e => e.Resources.ByResourceType(resource).Value != 0.0));
    }

    public ResourcePack GetTotalOutput() => new ResourcePack((IEnumerable<ResourceUnit>) this._entries.Values.SelectMany<FactionResourceOutput.ResourceOutputEntry, ResourceUnit>((Func<FactionResourceOutput.ResourceOutputEntry, IEnumerable<ResourceUnit>>) (s => s.Resources.Values)), true);

    /// <summary>
    /// Sums the resource over the matching entries. For example, 10 of a resource under one reason
    /// and 5 under another give a unit with value 15; with no matches the value stays 0.
    /// </summary>
    public ResourceUnit GetTotalResouce(ResourceType resource)
    {
      ResourceUnit totalResouce = new ResourceUnit()
      {
        Type = resource
      };
      foreach (FactionResourceOutput.ResourceOutputEntry resourceOutputEntry in this.GetEntriesForResource(resource))
        totalResouce.Value += resourceOutputEntry.Resources.ByResourceType(resource).Value;
      return totalResouce;
    }

    /// <summary>
    /// Clears the entry, then merges every pack into it with AddUniqueRange. An empty sequence
    /// leaves the entry empty, which removes it.
    /// </summary>
    public void SetOutput(OperationReason reason, IEnumerable<ResourcePack> packs)
    {
      FactionResourceOutput.ResourceOutputEntry resourceOutputEntry;
      if (!this._entries.TryGetValue(reason, out resourceOutputEntry))
      {
        resourceOutputEntry = new FactionResourceOutput.ResourceOutputEntry()
        {
          Reason = reason,
          Resources = new ResourcePack()
        };
        this._entries.Add(reason, resourceOutputEntry);
      }
      resourceOutputEntry.Resources.Clear();
      foreach (ResourcePack pack in packs)
        resourceOutputEntry.Resources.AddUniqueRange(pack);
      if (!resourceOutputEntry.Resources.IsEmpty)
        return;
      this._entries.Remove(resourceOutputEntry.Reason);
    }

    public void SetOutput(OperationReason reason, ResourcePack pack)
    {
      FactionResourceOutput.ResourceOutputEntry resourceOutputEntry;
      if (!this._entries.TryGetValue(reason, out resourceOutputEntry))
      {
        resourceOutputEntry = new FactionResourceOutput.ResourceOutputEntry()
        {
          Reason = reason
        };
        this._entries.Add(reason, resourceOutputEntry);
      }
      // Stores the given pack itself in the entry instead of filling a pack owned by the entry.
      resourceOutputEntry.Resources = pack;
      if (!resourceOutputEntry.Resources.IsEmpty)
        return;
      this._entries.Remove(resourceOutputEntry.Reason);
    }

    public void SetOutput(OperationReason reason, ResourceUnit unit)
    {
      FactionResourceOutput.ResourceOutputEntry resourceOutputEntry;
      if (!this._entries.TryGetValue(reason, out resourceOutputEntry))
      {
        resourceOutputEntry = new FactionResourceOutput.ResourceOutputEntry()
        {
          Reason = reason,
          Resources = new ResourcePack()
        };
        this._entries.Add(reason, resourceOutputEntry);
      }
      // Replaces all earlier resources for this reason with the single unit.
      resourceOutputEntry.Resources.Clear();
      resourceOutputEntry.Resources.Add(unit);
      if (!resourceOutputEntry.Resources.IsEmpty)
        return;
      this._entries.Remove(resourceOutputEntry.Reason);
    }

    /// <summary>
    /// Each entry goes to the wallet with its own reason. When the Amplitude client is enabled, the
    /// same resources are also reported under the label "Income".
    /// </summary>
    public void Apply(Wallet wallet)
    {
      foreach (FactionResourceOutput.ResourceOutputEntry entry in this.Entries)
      {
        wallet.Apply(entry.Resources, entry.Reason);
        AmplitudeWebClient instance = AmplitudeWebClient.Instance;
        if (instance.Enabled)
          instance.OnResourcesChanged(entry.Resources, "Income");
      }
    }

    public class ResourceOutputEntry
    {
      public ResourcePack Resources;
      public OperationReason Reason;
    }
  }
}
