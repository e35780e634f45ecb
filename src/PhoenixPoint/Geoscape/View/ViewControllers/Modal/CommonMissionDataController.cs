/*
 * Fills the shared mission stats panel used by the briefing modals. It shows haven alert level
 * only for sabotage and theft missions, always shows threat level, shows light conditions except
 * for alien base and base defense missions, and shows the enemy faction except for ambushes. Each
 * label comes from a lookup in ModalCommonResources.
 */
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class CommonMissionDataController : MonoBehaviour
	{
		public Text ThreatLevelText;
		public Image ThreatLevelImage;

		public GameObject AlertLevelRow;
		public Text AlertLevelText;
		public Image AlertLevelImage;

		public GameObject LightConditionsRow;
		public Text LightConditionsText;

		public GameObject EnemyRow;
		public Text EnemyText;
		public Image EnemyIcon;

		public void SetData(ModalCommonResources resources, GeoMission mission)
		{
			// These mission types take place at a haven, so their site must carry a GeoHaven
			// component.
			if (mission is GeoSabotageZoneMission || mission is GeoStealAircraftMission || mission is GeoStealResearchMission || mission is GeoStealResourcesFromHavenMission)
			{
				AlertLevelRow.SetActive(true);

				GeoHaven haven = mission.Site.GetComponent<GeoHaven>();
				// First throws if resources has no mapping for the haven's alert level.
				AlertLevelMapping alertLevel = resources.AlertLevels.First(al => al.AlertLevel == haven.AlertLevel);

				string levelName = alertLevel.Name.Localize();
				AlertLevelText.text = levelName;

				// A mapping without a ColorDef keeps the image's current color.
				if (alertLevel.ColorDef != null)
				{
					AlertLevelImage.color = alertLevel.ColorDef.Color;
				}
			}
			else
			{
				AlertLevelRow.SetActive(false);
			}

			// Threat level

			DifficultyThreatLevel threatLevel = mission.GetMissionThreatLevel(mission.MissionDef);
            // Every DifficultyThreatLevel the mission can return needs a ThreatLevels entry, or
            // First throws.
            ThreatLevelMapping threatLevelMapping = resources.ThreatLevels.First(tl => tl.ThreatLevel == threatLevel);
			string threatLevelName = threatLevelMapping.Name.Localize();
			ThreatLevelText.text = threatLevelName;

			if (threatLevelMapping.ColorDef != null)
			{
				ThreatLevelImage.color = threatLevelMapping.ColorDef.Color;
			}

			if (mission is GeoAlienBaseMission || mission is GeoPhoenixBaseDefenseMission)
			{
				LightConditionsRow.SetActive(false);
			}
			else
			{
				LightConditionsRow.SetActive(true);

				// Lighting conditions

				System.DateTime currentTime = mission.Site.LocalTime.DateTime;
				// Takes the first lighting entry whose start–end window holds the site's local
				// time. The entries must cover every time, and order decides overlaps.
				string LightsConditions = resources.LightingConditions.First(lc => currentTime.Between(lc.TimeStart.dateTime, lc.TimeEnd.dateTime)).Name.Localize();

				LightConditionsText.text = LightsConditions;
			}

			if (mission is GeoAmbushMission)
			{
				EnemyRow.SetActive(false);
			}
			else
			{
				EnemyRow.SetActive(true);

				var enemyFaction = mission.GetEnemyFaction();

				// The name and icon come from the faction info that resources returns for the
				// enemy faction.
				FactionInfoMapping factionInfo = resources.GetFactionInfo(enemyFaction);
				EnemyText.text = factionInfo.Name.Localize();
				EnemyIcon.sprite = factionInfo.Icon;
			}
		}

	}
}
