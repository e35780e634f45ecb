/*
 * Holds the research tag and the amount that ResearchBonusResearchReward adds to the faction's
 * research modifiers.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class ResearchBonusResearchRewardDef : ResearchRewardDef
	{
		public float Amount;

		public ResearchTagDef Tag;

		public override ResearchReward Instantiate()
		{
			return new ResearchBonusResearchReward(this);
		}
	}
}
