/*
 * Holds the effect def that StatusBuffResearchReward adds as a tactical faction effect.
 */
using Base.Entities.Effects;
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class StatusBuffResearchRewardDef : ResearchRewardDef
	{
		public EffectDef StatusBuffEffectDef;

		public override ResearchReward Instantiate()
		{
			return new StatusBuffResearchReward(this);
		}
	}
}
