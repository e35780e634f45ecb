/*
 * Config def for the receive-item counter. It holds an optional item def and an optional item type
 * tag that added items must match, is flagged as a counter requirement and creates a
 * ReceiveItemResearchRequirement.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Entities.GameTagsTypes;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ReceiveItemResearchRequirementDef : ResearchRequirementDef
    {
        /// <summary>
        /// With both this and Tag null, every added item counts by its stack size.
        /// </summary>
        public ItemDef ItemDef;
        public ItemTypeTagDef Tag;

        public override bool IsCounterRequirement => true;

        public override ResearchRequirement Instantiate()
        {
            return new ReceiveItemResearchRequirement(this);
        }
    }
}
