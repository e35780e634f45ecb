/*
 * Shows the result of a finished haven infiltration mission taken from the modal's Data. The show
 * handler recognises five mission kinds, recovering from each the mission and the haven zone whose
 * art becomes the background. It then looks up the viewer faction's tactical result and the
 * localized texts bound to that mission definition in Binds. A won result picks the victory title,
 * colour and description, and any other state picks the defeat set. An unknown mission kind or a
 * missing text entry logs an error and closes the modal without filling it.
 */
using System;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[RequireComponent(typeof(global::PhoenixPoint.Common.View.ViewControllers.UIModal))]
	public class HavenInfiltrateMissionOutcomeDataBind : MonoBehaviour, IModalHandler
	{
		public TopBarController TopBar;

		public Image Background;

		public DescriptionController Description;

		public RewardsController Rewards;

		public AttitudeChangeController Attitude;

		/// <summary>
		/// Per-mission victory and defeat texts, matched by TacMissionTypeDef in the show handler.
		/// </summary>
		public HavenInfiltrateMissionOutcomeData Binds;

		public Color PositiveColor = Color.green;

		public Color NegativeColor = Color.red;

		/// <summary>
		/// Stops redraws between show and hide, and is cleared only by ModalHideHandler.
		/// </summary>
		private bool _shown;

		private global::PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		public void ModalShowHandler(global::PhoenixPoint.Common.View.ViewControllers.UIModal modal)
		{
			if (!_shown)
			{
				_shown = true;
				// Hide is subscribed only on the first show, so the handler isn't added twice.
				if ((UnityEngine.Object)_modal == (UnityEngine.Object)null)
				{
					_modal = GetComponent<global::PhoenixPoint.Common.View.ViewControllers.UIModal>();
					_modal.OnModalHide += ModalHideHandler;
				}
				// Both stay null unless _modal.Data matches one of the mission kinds below.
				GeoMission mission = null;
				GeoHavenZone zone = null;
				// Each haven mission kind stores its zone under its own member name.
				if (_modal.Data is GeoStealResourcesFromHavenMission)
				{
					GeoStealResourcesFromHavenMission geoStealResourcesFromHavenMission = (GeoStealResourcesFromHavenMission)_modal.Data;
					_ = geoStealResourcesFromHavenMission.Haven;
					zone = geoStealResourcesFromHavenMission.AttackedZone;
					mission = geoStealResourcesFromHavenMission;
				}
				else if (_modal.Data is GeoSabotageZoneMission)
				{
					GeoSabotageZoneMission geoSabotageZoneMission = (GeoSabotageZoneMission)_modal.Data;
					_ = geoSabotageZoneMission.Haven;
					zone = geoSabotageZoneMission.AttackedZone;
					mission = geoSabotageZoneMission;
				}
				else if (_modal.Data is GeoStealResearchMission)
				{
					GeoStealResearchMission geoStealResearchMission = (GeoStealResearchMission)_modal.Data;
					_ = geoStealResearchMission.Haven;
					zone = geoStealResearchMission.AttackedZone;
					mission = geoStealResearchMission;
				}
				else if (_modal.Data is GeoStealAircraftMission)
				{
					GeoStealAircraftMission geoStealAircraftMission = (GeoStealAircraftMission)_modal.Data;
					_ = geoStealAircraftMission.Haven;
					zone = geoStealAircraftMission.Zone;
					mission = geoStealAircraftMission;
				}
				else if (_modal.Data is GeoAssassinateHavenLeaderMission)
				{
					// The assassination keeps no zone: its art is the first zone that offers it.
					GeoAssassinateHavenLeaderMission geoAssassinateHavenLeaderMission = (GeoAssassinateHavenLeaderMission)_modal.Data;
					zone = geoAssassinateHavenLeaderMission.Haven.Zones.FirstOrDefault((GeoHavenZone z) => z.Def.AvailableMissions.Contains(geoAssassinateHavenLeaderMission.MissionDef));
					mission = geoAssassinateHavenLeaderMission;
				}
				// Data of any other type leaves mission null, which makes the modal close right
				// away.
				if (mission == null)
				{
					Debug.LogError("ModalModule: Haven Missions Outcome type is not found. Skipping haven mission outcome.");
					_modal.Close();
					return;
				}
				// Only the viewer faction's own result decides between victory and defeat.
				FactionResult resultByFacionDef = mission.Result.GetResultByFacionDef(mission.Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
				HavenInfiltrateMissionOutcomeFactionDataEntry outcomeEntry = Binds.Missions.FirstOrDefault((HavenInfiltrateMissionOutcomeFactionDataEntry e) => e.Mission == mission.MissionDef);
				if (outcomeEntry == null)
				{
					Debug.LogError("ModalModule: Haven Missions Outcome mission data bind is not found. Skipping haven mission outcome.");
					_modal.Close();
					return;
				}
				// Any state other than Won, not only a loss, is shown with the defeat texts and
				// NegativeColor.
				bool won = resultByFacionDef.State == TacFactionState.Won;
				TopBar.Icon.sprite = mission.Site.Owner.Def.GeoFactionViewDef.DefaultBaseIconLarge;
				TopBar.Title.text = (won ? outcomeEntry.VictoryKey.Localize() : outcomeEntry.DefeatKey.Localize());
				TopBar.Title.color = (won ? PositiveColor : NegativeColor);
				TopBar.Subtitle.text = mission.Site.LocalizedSiteName;
				// zone must be non-null here. For the assassination it is null when no haven zone
				// offers that mission definition.
				Background.sprite = zone.GetZoneArt();
				GeoFactionRewardApplyResult applyResult = mission.Reward.ApplyResult;
				Attitude.SetAttitudes(applyResult.Diplomacy);
				Description.Description.text = (won ? outcomeEntry.VictoryDescription.Localize() : outcomeEntry.DefeatDescription.Localize());
				Rewards.SetReward(mission.Reward);
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}

		private void UpdateDiplomacy(Text label, int delta)
		{
			if (delta > 0)
			{
				label.color = PositiveColor;
				label.text = "+" + delta;
			}
			else
			{
				label.color = NegativeColor;
				label.text = delta.ToString();
			}
		}
	}
}
