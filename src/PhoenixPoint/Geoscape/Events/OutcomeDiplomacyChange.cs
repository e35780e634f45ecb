/*
 * Describes a diplomacy change that an event outcome applies: a Value aimed at a target faction,
 * coming from either a named party faction or the party marked SiteLeader, with the constructor
 * used deciding which.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Events
{
    [Serializable]
    public struct OutcomeDiplomacyChange
    {
        public GeoFactionDef PartyFaction;

        public GeoFactionDef TargetFaction;

        public OutcomeDiplomacyChange.ChangeTarget PartyType;

        public int Value;

        public OutcomeDiplomacyChange(GeoFactionDef party, GeoFactionDef target, int value)
        {
            this.PartyFaction = party;
            this.TargetFaction = target;
            this.Value = value;
            this.PartyType = OutcomeDiplomacyChange.ChangeTarget.Faction;
        }

        /// <summary>
        /// Leaves PartyFaction null and marks the party as SiteLeader, so PartyType, not
        /// PartyFaction, tells the two forms apart.
        /// </summary>
        public OutcomeDiplomacyChange(GeoFactionDef target, int value)
        {
            this.PartyFaction = null;
            this.TargetFaction = target;
            this.Value = value;
            this.PartyType = OutcomeDiplomacyChange.ChangeTarget.SiteLeader;
        }

        public enum ChangeTarget
        {
            SiteLeader,
            Faction
        }
    }
}
