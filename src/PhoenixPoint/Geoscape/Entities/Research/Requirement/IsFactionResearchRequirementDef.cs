/*
 * Config def naming the faction for which the is-faction requirement is met at initialization. It
 * creates an IsFactionResearchRequirement for itself.
 */
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(ResearchRequirementDef))]
    public class IsFactionResearchRequirementDef : ResearchRequirementDef
    {
        public GeoFactionDef Faction;

        public override ResearchRequirement Instantiate()
        {
            return new IsFactionResearchRequirement(this);
        }
    }
}
