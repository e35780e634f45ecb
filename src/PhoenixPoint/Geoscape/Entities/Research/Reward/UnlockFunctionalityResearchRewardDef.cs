/*
 * Holds the game tag that UnlockFunctionalityResearchReward adds to or removes from a faction.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class UnlockFunctionalityResearchRewardDef : ResearchRewardDef
	{
		public GameTagDef Tag;

		public override ResearchReward Instantiate()
		{
			return new UnlockFunctionalityResearchReward(this);
		}
	}
}
