using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Sites;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
    /// <summary>
    /// A faction's request that another faction attack a zone type of a third faction's havens,
    /// with the reward it pays once the attack is done.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class FactionAggressionRequest
    {
        public GeoFactionDef FromFaction;

        public GeoFactionDef AgainstFaction;

        public GeoHavenZoneDef AgainstZoneType;

        public LocalizedTextBind Description;

        public LocalizedTextBind Summary;

        public ResourcePack ResourcesReward;

        public int FactionDiplomacyReward;

        public bool Accepted;

        /// <summary>
        /// The texts take the zone type's name as {0} and the target faction's name as {1}.
        /// </summary>
        public string GetDescription()
        {
            return Format(Description);
        }

        public string GetSummary()
        {
            return Format(Summary);
        }

        private string Format(LocalizedTextBind text)
        {
            string zoneName = AgainstZoneType?.ViewElementDef?.DisplayName1?.Localize() ?? string.Empty;
            string factionName = AgainstFaction?.Name?.Localize() ?? string.Empty;
            return string.Format(text.Localize(), zoneName, factionName);
        }
    }
}
