/*
 * Adds a haven zone def to the faction's available build zones, or removes it. Both directions use
 * the def's single Zone.
 */
using System.Collections.Generic;
using Base;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class HavenZoneResearchReward : ResearchReward
	{
		private HavenZoneResearchRewardDef _def => (HavenZoneResearchRewardDef)base.BaseDef;

		public HavenZoneResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			// Global.AddNotContained adds the zone to the faction's available build zones.
			Global.AddNotContained(faction.AvailableBuildZones, _def.Zone);
		}

		public override void RemoveReward(GeoFaction faction)
		{
			faction.AvailableBuildZones.Remove(_def.Zone);
		}
	}
}
