/*
 * Lists the facility defs that FacilityResearchReward makes available to a Phoenix faction.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class FacilityResearchRewardDef : ResearchRewardDef
	{
		public PhoenixFacilityDef[] Facilities;

		public override ResearchReward Instantiate()
		{
			return new FacilityResearchReward(this);
		}
	}
}
