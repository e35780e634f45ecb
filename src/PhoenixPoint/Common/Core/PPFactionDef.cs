/*
 * Faction definition asset that holds a list of short names and also serves as a key for
 * diplomatic parties.
 */
using System;
using System.Linq;
using Base;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  [CreateAssetMenu(fileName = "PPFactionDef", menuName = "Defs/Phoenix/PPFactionDef", order = 10)]
  [SerializeType(InheritCustomCreateFrom = typeof (BaseDef))]
  public class PPFactionDef : BaseDef, IDiplomaticPartyKey
  {
    public string[] ShortNames;

    /// <summary>
    /// The first short name, or null when ShortNames is null or empty.
    /// </summary>
    public string ShortName => this.ShortNames?.FirstOrDefault<string>();

    public string GetName() => Global.StripSuffix(this.name, "_FactionDef");

    public bool MatchesShortName(string shortName)
    {
      if (this.ShortNames == null)
        return false;
      for (int index = 0; index < this.ShortNames.Length; ++index)
      {
        // Ordinal match that ignores case, so "ABC" and "abc" both match.
        if (this.ShortNames[index].Equals(shortName, StringComparison.OrdinalIgnoreCase))
          return true;
      }
      return false;
    }
  }
}
