/*
 * Config def for the destroy-site counter. It holds optional owner faction, site type and alien
 * base type filters, is flagged as a counter requirement and creates a
 * DestroySiteResearchRequirement for itself.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class DestroySiteResearchRequirementDef : ResearchRequirementDef
    {
        /// <summary>
        /// Null accepts sites owned by any faction.
        /// </summary>
        public GeoFactionDef FactionDef;
        /// <summary>
        /// GeoSiteType.None matches any related site type.
        /// </summary>
        public GeoSiteType Type;
        /// <summary>
        /// Null skips the alien base type check.
        /// </summary>
        public GeoAlienBaseTypeDef AlienBaseDef;

        public override bool IsCounterRequirement => true;

        public override ResearchRequirement Instantiate()
        {
            return new DestroySiteResearchRequirement(this);
        }
    }
}
