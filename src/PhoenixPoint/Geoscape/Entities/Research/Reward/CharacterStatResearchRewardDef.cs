/*
 * Holds the passive modifier ability that CharacterStatResearchReward grants to a faction.
 */
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class CharacterStatResearchRewardDef : ResearchRewardDef
	{
		public PassiveModifierAbilityDef PassiveModifierAbilityDef;

		public override ResearchReward Instantiate()
		{
			return new CharacterStatResearchReward(this);
		}
	}
}
