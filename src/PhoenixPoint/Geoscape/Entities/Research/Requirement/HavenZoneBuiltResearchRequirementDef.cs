/*
 * Config def naming the haven zone type to count and an optional faction to restrict it to. It
 * creates a HavenZoneBuiltResearchRequirement.
 */
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(ResearchRequirementDef))]
    public class HavenZoneBuiltResearchRequirementDef : ResearchRequirementDef
    {
        public GeoHavenZoneDef HavenZoneDef;
        /// <summary>
        /// Null watches New Jericho, Synedrion and Anu together.
        /// </summary>
        public GeoFactionDef Faction;

        public override ResearchRequirement Instantiate()
        {
            return new HavenZoneBuiltResearchRequirement(this);
        }
    }
}
