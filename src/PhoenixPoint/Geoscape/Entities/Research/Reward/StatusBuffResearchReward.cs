/*
 * Adds a tactical faction effect when research completes and removes the same effect def on
 * RemoveReward.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class StatusBuffResearchReward : ResearchReward
	{
		public override bool IsEffectReward => true;

		private StatusBuffResearchRewardDef _def => (StatusBuffResearchRewardDef)base.BaseDef;

		public StatusBuffResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			faction.AddTacticalFactionEffect(_def.StatusBuffEffectDef);
		}

		public override void RemoveReward(GeoFaction faction)
		{
			faction.RemoveTacticalFactionEffect(_def.StatusBuffEffectDef);
		}
	}
}
