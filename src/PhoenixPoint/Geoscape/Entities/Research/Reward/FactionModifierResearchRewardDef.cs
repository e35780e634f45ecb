/*
 * Holds the values FactionModifierResearchReward applies. A zero modifier changes nothing in
 * either direction.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class FactionModifierResearchRewardDef : ResearchRewardDef
	{
		public float ScannerRangeModifier;

		public float HavenDefenseModifier;

		/// <summary>
		/// Applied only when greater than zero, and not removed by RemoveReward.
		/// </summary>
		public float HavenDefensePrepTimeHours;

		public float ExperienceAfterMissionModifier;

		public float HavenAttackerStrengthModifier;

		public float RecruitmentModifier;

		public float BreachPointModifier;

		/// <summary>
		/// Only a true value has an effect.
		/// </summary>
		public bool ScannerCanRevealAlienBases;

		public override ResearchReward Instantiate()
		{
			return new FactionModifierResearchReward(this);
		}
	}
}
