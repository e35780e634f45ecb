/*
 * Serializable diplomacy settings toward one faction, with a faction range built from -10 and 10
 * and a leader range built from -30 and 30; it prints as the faction.
 */
using System;
using Base.Utils;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Common.Core
{
  [Serializable]
  public class DiplomacyRelation
  {
    public GeoFactionDef WithFaction;
    public RangeDataInt FactionDiplomacy = new RangeDataInt(-10, 10);
    public RangeDataInt LeaderDiplomacy = new RangeDataInt(-30, 30);

    public override string ToString()
    {
      return $"{WithFaction}";
    }
  }
}
