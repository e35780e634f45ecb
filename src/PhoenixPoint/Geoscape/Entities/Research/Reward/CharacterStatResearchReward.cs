/*
 * Adds one passive modifier ability to the faction's character stat modifiers when granted.
 * RemoveReward does not take it back.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class CharacterStatResearchReward : ResearchReward
	{
		private CharacterStatResearchRewardDef _def => (CharacterStatResearchRewardDef)base.Def;

		public override bool IsEffectReward { get; } = true;

		public CharacterStatResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			CharacterStatResearchRewardDef def = _def;
			// When the faction has no stat modifier object, the null-conditional call adds
			// nothing.
			faction.FactionStatModifiers?.AddCharacterPassiveModifier(def.PassiveModifierAbilityDef);
		}

		public override void RemoveReward(GeoFaction faction)
		{
		}
	}
}
