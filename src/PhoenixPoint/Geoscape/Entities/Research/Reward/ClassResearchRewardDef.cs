/*
 * Holds the specialization that ClassResearchReward adds to or removes from a faction.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class ClassResearchRewardDef : ResearchRewardDef
	{
		public SpecializationDef SpecializationDef;

		public override ResearchReward Instantiate()
		{
			return new ClassResearchReward(this);
		}
	}
}
