/*
 * Config def for the capture counter. It holds a faction, an actor and a tag, flags itself as a
 * counter requirement and creates a CaptureActorResearchRequirement bound to itself.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class CaptureActorResearchRequirementDef : ResearchRequirementDef
    {
        public PPFactionDef Faction;
        public TacticalActorDef Actor;
        public GameTagDef Tag;

        public override bool IsCounterRequirement => true;

        public override ResearchRequirement Instantiate()
        {
            return new CaptureActorResearchRequirement(this);
        }
    }
}
