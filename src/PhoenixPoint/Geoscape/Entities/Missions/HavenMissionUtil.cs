/*
 * Works out the diplomacy and zone-damage results of attacking a haven.
 * GetInfiltrationMissionReward builds diplomacy penalties toward the viewer faction, coming from
 * the site's owner and from the haven's leader. ProcessHavenAttackCommonRewards fills a
 * GeoFactionReward with zone damage based on structural integrity and merges in that infiltration
 * reward. It then clears the site's active mission and reports the reward's resources to
 * analytics.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities.Abilities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Missions;

public static class HavenMissionUtil
{
	public static MissionRewardDescription GetInfiltrationMissionReward(GeoMission mission, bool finalResult = true)
	{
		GeoSite site = mission.Site;
		MissionRewardDescription result = default(MissionRewardDescription);
		GeoFaction viewerFaction = mission.Site.GeoLevel.ViewerFaction;
		// Both changes go through AddDiplomacyChange, so if the owner and the leader are the same
		// party, the two values add up in one entry.
		result.AddDiplomacyChange(site.Owner, viewerFaction, viewerFaction.Diplomacy.Def.FactionAttacksOtherFactionDipomacyChange);
		result.AddDiplomacyChange(site.GetComponent<GeoHaven>().Leader, viewerFaction, viewerFaction.Diplomacy.Def.FactionAttacksOtherHavenDipomacyChange);
		// Passing false leaves only the direct changes and skips the knock-on changes to other
		// factions.
		if (finalResult)
		{
			result.AddSecondaryDiplomacy();
		}
		return result;
	}

	public static void ProcessHavenAttackCommonRewards(GeoMission mission, GeoHavenZone zone, TacMissionResult result, GeoFactionReward reward, bool addInfiltrationRewards = true)
	{
		GeoSite site = mission.Site;
		// Secondary effects are turned off on the reward because the infiltration description
		// added below already has its secondary changes worked in.
		reward.ApplySecondaryDiplomacyEffects = false;
		float integrity = 0f;
		result.GetResultByFacionDef(site.GeoLevel.ViewerFaction.Def.PPFactionDef);
		if (zone != null)
		{
			integrity = GeoMission.GetTotalStructuralTargetsIntegrity(result);
			// Damage is current health minus the share kept by integrity. Example: Max 100, Value
			// 80 and integrity 0.5 give 30 damage. Integrity 0.9 gives -10, so no damage is added.
			int zoneDamage = Mathf.RoundToInt((float)zone.Health.Value - (float)zone.Health.Max * integrity);
			if (zoneDamage > 0)
			{
				reward.DamageZones.Add(new KeyValuePair<GeoHavenZone, int>(zone, zoneDamage));
			}
		}
		if (addInfiltrationRewards)
		{
			MissionRewardDescription infiltrationMissionReward = GetInfiltrationMissionReward(mission);
			reward.AddRewardDescription(infiltrationMissionReward);
		}
		// The site's mission is cleared only if it is still this one, so a different active
		// mission is left alone.
		if (site.ActiveMission == mission)
		{
			site.ActiveMission = null;
		}
		AmplitudeWebClient instance = AmplitudeWebClient.Instance;
		if (instance.Enabled && reward.Resources != null)
		{
			instance.OnResourcesChanged(reward.Resources, "Raid");
		}
	}
}
