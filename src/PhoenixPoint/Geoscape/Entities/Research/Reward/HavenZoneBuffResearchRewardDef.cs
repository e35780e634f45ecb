/*
 * Holds the five haven output deltas that HavenZoneBuffResearchReward adds and later subtracts.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class HavenZoneBuffResearchRewardDef : ResearchRewardDef
	{
		public float FoodModifier;

		public float DeploymentModifier;

		public float ProductionModifier;

		public float ResearchModifier;

		public float GlobalModifier;

		public override ResearchReward Instantiate()
		{
			return new HavenZoneBuffResearchReward(this);
		}
	}
}
