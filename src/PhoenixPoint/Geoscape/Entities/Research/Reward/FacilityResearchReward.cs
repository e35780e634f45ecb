/*
 * Makes facility defs available, or unavailable, to a Phoenix faction. It walks the def's
 * Facilities array in both directions. Non-Phoenix factions are left untouched.
 */
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class FacilityResearchReward : ResearchReward
	{
		private FacilityResearchRewardDef _def => (FacilityResearchRewardDef)base.BaseDef;

		public FacilityResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			if (faction is GeoPhoenixFaction)
			{
				GeoPhoenixFaction geoPhoenixFaction = (GeoPhoenixFaction)faction;
				PhoenixFacilityDef[] facilities = _def.Facilities;
				foreach (PhoenixFacilityDef facilityDef in facilities)
				{
					// The Contains check keeps each facility in the available list only once, even
					// when several rewards grant it.
					if (!geoPhoenixFaction.AvailableFacilities.Contains(facilityDef))
					{
						geoPhoenixFaction.AvailableFacilities.Add(facilityDef);
					}
				}
			}
		}

		public override void RemoveReward(GeoFaction faction)
		{
			if (faction is GeoPhoenixFaction)
			{
				GeoPhoenixFaction geoPhoenixFaction = (GeoPhoenixFaction)faction;
				PhoenixFacilityDef[] facilities = _def.Facilities;
				foreach (PhoenixFacilityDef facilityDef in facilities)
				{
					// Removes each listed facility that is present. A facility also granted by
					// another reward is removed all the same.
					if (geoPhoenixFaction.AvailableFacilities.Contains(facilityDef))
					{
						geoPhoenixFaction.AvailableFacilities.Remove(facilityDef);
					}
				}
			}
		}
	}
}
