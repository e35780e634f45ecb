/*
 * Tuning data for diplomacy: the ordered list of states with their value ranges, the bound that
 * PartyDiplomacy uses to clamp each relation to plus or minus MaxDiplomacy, and fixed change
 * amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  [CreateAssetMenu(fileName = "PartyDiplomacySettingsDef", menuName = "Defs/Levels/PartyDiplomacySettingsDef")]
  [SerializeType(InheritCustomCreateFrom = typeof (BaseDef))]
  public class PartyDiplomacySettingsDef : BaseDef
  {
    public List<PartyDiplomacyStateEntry> DiplomacyStates;
    public int MaxDiplomacy = 100;
    public int PhoenixFactionAggressionDiplomacySet = -75;
    [Header("Secondary diplomacy effects parameters")]
    public int FactionAttacksOtherFactionDipomacyChange = -5;
    public int FactionAttacksOtherHavenDipomacyChange = -20;
    public int FactionDestorysOtherFactionHavenDiplomacyChange = -15;
    public int AlienDestroysFactionDiplomacyChange = -2;

    /// <summary>
    /// Returns the first entry with that state, or null when none matches.
    /// </summary>
    public PartyDiplomacyStateEntry GetStateEntry(PartyDiplomacyState state) => this.DiplomacyStates.FirstOrDefault<PartyDiplomacyStateEntry>((Func<PartyDiplomacyStateEntry, bool>) (s => s.State == state));
  }
}
