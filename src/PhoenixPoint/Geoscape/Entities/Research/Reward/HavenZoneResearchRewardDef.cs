/*
 * Holds the haven zone that HavenZoneResearchReward unlocks for building.
 */
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities.Sites;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	[SerializeType(InheritCustomCreateFrom = typeof(ResearchRewardDef))]
	public class HavenZoneResearchRewardDef : ResearchRewardDef
	{
		public GeoHavenZoneDef Zone;

		public override ResearchReward Instantiate()
		{
			return new HavenZoneResearchReward(this);
		}
	}
}
