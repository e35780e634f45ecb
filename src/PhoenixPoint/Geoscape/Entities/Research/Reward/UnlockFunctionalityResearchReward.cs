/*
 * Unlocks functionality by adding the def's game tag to the faction's tags, and removes that tag
 * on RemoveReward.
 */
using Base;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class UnlockFunctionalityResearchReward : ResearchReward
	{
		private UnlockFunctionalityResearchRewardDef _def => (UnlockFunctionalityResearchRewardDef)base.BaseDef;

		public UnlockFunctionalityResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			// Global.AddNotContained adds the def's tag to the faction's tags.
			Global.AddNotContained(faction.GameTags, _def.Tag);
		}

		public override void RemoveReward(GeoFaction faction)
		{
			faction.GameTags.Remove(_def.Tag);
		}
	}
}
