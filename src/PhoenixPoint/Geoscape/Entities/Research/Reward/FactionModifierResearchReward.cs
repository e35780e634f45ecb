/*
 * Applies a set of faction-wide numeric modifiers when research completes. It covers scanner
 * range, breach points, haven defense, post-mission experience, haven attacker strength and
 * recruitment. It can also extend haven defense preparation time and enable alien base reveal by
 * scanner. RemoveReward applies the same six numeric modifiers negated. The prep time and the
 * reveal flag are not reverted by it.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class FactionModifierResearchReward : ResearchReward
	{
		public override bool IsEffectReward => true;

		private FactionModifierResearchRewardDef _def => (FactionModifierResearchRewardDef)base.BaseDef;

		public FactionModifierResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			FactionModifierResearchRewardDef def = _def;
			faction.FactionStatModifiers.ModifyScannerRange(def.ScannerRangeModifier);
			faction.FactionStatModifiers.ModifyBreachPoints(def.BreachPointModifier);
			faction.FactionStatModifiers.ModifyHavenDefense(def.HavenDefenseModifier);
			faction.FactionStatModifiers.ModifyExperienceAfterMission(def.ExperienceAfterMissionModifier);
			faction.FactionStatModifiers.ModifyHavenAttacker(def.HavenAttackerStrengthModifier);
			faction.FactionStatModifiers.ModifyRecruitment(def.RecruitmentModifier);
			// Prep time is added only when positive, so zero or negative values do nothing.
			if (def.HavenDefensePrepTimeHours > 0f)
			{
				faction.FactionStatModifiers.AddHavenDefensePrepTime(def.HavenDefensePrepTimeHours);
			}
			// The flag is only ever set to true here, and a false def value leaves the current
			// setting alone.
			if (_def.ScannerCanRevealAlienBases)
			{
				faction.FactionStatModifiers.ScannerCanRevelAlienBases = _def.ScannerCanRevealAlienBases;
			}
		}

		public override void RemoveReward(GeoFaction faction)
		{
			FactionModifierResearchRewardDef def = _def;
			// Each value is multiplied by -1 to cancel the earlier call. Example:
			// ScannerRangeModifier 500 adds 500 on give and -500 here.
			faction.FactionStatModifiers.ModifyScannerRange(-1f * def.ScannerRangeModifier);
			faction.FactionStatModifiers.ModifyBreachPoints(-1f * def.BreachPointModifier);
			faction.FactionStatModifiers.ModifyHavenDefense(-1f * def.HavenDefenseModifier);
			faction.FactionStatModifiers.ModifyExperienceAfterMission(-1f * def.ExperienceAfterMissionModifier);
			faction.FactionStatModifiers.ModifyHavenAttacker(-1f * def.HavenAttackerStrengthModifier);
			faction.FactionStatModifiers.ModifyRecruitment(-1f * def.RecruitmentModifier);
		}
	}
}
