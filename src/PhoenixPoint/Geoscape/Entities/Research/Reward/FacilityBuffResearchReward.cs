/*
 * Buffs Phoenix base facilities when research completes. Other faction types get nothing. With a
 * facility set, a buff with the def's modification type and increase is added for that facility.
 * Without one, the increase goes to the global production modifier instead. RemoveReward does not
 * reverse either case.
 */
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class FacilityBuffResearchReward : ResearchReward
	{
		public override bool IsEffectReward => true;

		private FacilityBuffResearchRewardDef _facilityBuffResearchRewardDef => (FacilityBuffResearchRewardDef)base.BaseDef;

		public FacilityBuffResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			// Only a GeoPhoenixFaction has facility buffs, so every other faction is skipped.
			if (faction is GeoPhoenixFaction geoPhoenixFaction)
			{
				FacilityBuffResearchRewardDef facilityBuffResearchRewardDef = _facilityBuffResearchRewardDef;
				// A null Facility switches to the global production path, where ModificationType
				// is not used.
				if (!(_facilityBuffResearchRewardDef.Facility == null))
				{
					GeoFactionFacilityBuff buff = new GeoFactionFacilityBuff(facilityBuffResearchRewardDef.Facility, facilityBuffResearchRewardDef.ModificationType, facilityBuffResearchRewardDef.Increase);
					geoPhoenixFaction.FacilityBuffs.AddFacilityBuff(buff);
				}
				else
				{
					geoPhoenixFaction.FacilityBuffs.AddGlobalProductionModifier(_facilityBuffResearchRewardDef.Increase);
				}
			}
		}

		public override void RemoveReward(GeoFaction faction)
		{
		}
	}
}
