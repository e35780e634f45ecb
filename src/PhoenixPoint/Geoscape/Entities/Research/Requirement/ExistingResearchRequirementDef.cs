/*
 * Config def for the existing-research requirement. It holds the research to watch, an optional
 * tag that research must carry and an optional faction tracked instead of the owner, and creates
 * an ExistingResearchRequirement.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ExistingResearchRequirementDef : ResearchRequirementDef
    {
        public ResearchDef Research;
        /// <summary>
        /// Null skips the tag check on completion events.
        /// </summary>
        public ResearchTagDef Tag;
        [Tooltip("Track other faction's research")]
        public GeoFactionDef Faction;

        public override ResearchRequirement Instantiate()
        {
            return new ExistingResearchRequirement(this);
        }
    }
}
