/*
 * Adds a research speed modifier scoped to one research tag. Removal adds the negated amount
 * through the same call. Example: Amount 0.2 adds 0.2 and removal adds -0.2, so the net change is
 * zero.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class ResearchBonusResearchReward : ResearchReward
	{
		public override bool IsEffectReward => true;

		public ResearchBonusResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			ResearchBonusResearchRewardDef researchBonusResearchRewardDef = (ResearchBonusResearchRewardDef)base.BaseDef;
			// With no stat modifier object on the faction, nothing is applied.
			faction.FactionStatModifiers?.AddResearchModifier(researchBonusResearchRewardDef.Tag, researchBonusResearchRewardDef.Amount);
		}

		public override void RemoveReward(GeoFaction faction)
		{
			ResearchBonusResearchRewardDef researchBonusResearchRewardDef = (ResearchBonusResearchRewardDef)base.BaseDef;
			faction.FactionStatModifiers?.AddResearchModifier(researchBonusResearchRewardDef.Tag, -1f * researchBonusResearchRewardDef.Amount);
		}
	}
}
