/*
 * Config def holding the mission tag a won mission must carry. It creates a
 * MissionResearchRequirement for itself.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class MissionResearchRequirementDef : ResearchRequirementDef
    {
        public MissionTagDef MissionTagDef;

        public override ResearchRequirement Instantiate()
        {
            return new MissionResearchRequirement(this);
        }
    }
}
