using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
    /// <summary>
    /// What one faction holds toward another faction beside the diplomacy value: its diplomatic
    /// objective (a point of interest with its texts), its pending aggression request and whether
    /// the two have gone to war.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class FactionDiplomacyState
    {
        public PartyDiplomacy.Relation Relation;

        public GeoSite PointOfInterest;

        public LocalizedTextBind Title;

        public LocalizedTextBind Description;

        public FactionAggressionRequest AggresionMission;

        public bool AtWar;

        public PPFactionDef FactionDef => (PPFactionDef)Relation.WithParty;

        public FactionDiplomacyState()
        {
        }

        public FactionDiplomacyState(PartyDiplomacy.Relation relation)
        {
            Relation = relation;
        }
    }
}
