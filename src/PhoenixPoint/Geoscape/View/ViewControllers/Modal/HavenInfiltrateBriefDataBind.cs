/*
 * Fills the haven infiltration brief modal from a HavenInfiltrateBriefMissionsData read from the
 * modal's Data. On show it binds to the sibling UIModal and collects the mission buttons, both
 * only once. It then hides every button, rebinds one button per offered mission, and selects and
 * displays the first mission. Clicking a button goes through OnMissionSelected into
 * SetMissionData, which redraws the panels and writes the choice back into the shared data's
 * Result. The _shown flag, cleared by the modal's hide event, makes a repeated show call do
 * nothing while the modal is still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Sites;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[RequireComponent(typeof(global::PhoenixPoint.Common.View.ViewControllers.UIModal))]
	public class HavenInfiltrateBriefDataBind : MonoBehaviour, IModalHandler
	{
		[Header("Commmon bindings")]
		public ModalCommonResources CommonResources;

		public TopBarController TopBarInfo;

		public LeaderInfoController LeaderInfo;

		public CommonMissionDataController CommonMissionData;

		public ObjectivesController ObjectivesInfo;

		public AttitudeChangeController AttitudeChangedInfo;

		public RewardsController Rewards;

		[Header("Specific bindings")]
		public Image HavenZoneBackground;

		public GameObject AvailableMissionsContainer;

		public Image FactionIcon;

		public global::PhoenixPoint.Common.View.ViewControllers.ButtonTabbingController TabbingController;

		[Header("Mission objectives art")]
		public List<ModalMissionObjectivesView> MissionObjectivesView;

		/// <summary>
		/// Set on the first show call and cleared only by ModalHideHandler, so a second show before
		/// hiding is ignored.
		/// </summary>
		private bool _shown;

		private global::PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		private HavenInfiltrateBriefMissionsData _briefData;

		/// <summary>
		/// Built once from the children of AvailableMissionsContainer. Building it only once keeps
		/// each button's MissionSelected from gaining a duplicate handler.
		/// </summary>
		private List<HavenInfiltrateMissionButton> _missionButtons;

		public void ModalShowHandler(global::PhoenixPoint.Common.View.ViewControllers.UIModal modal)
		{
			if (!_shown)
			{
				_shown = true;
				// The hide subscription is added only on the first show, so repeated open and
				// close cycles don't stack handlers.
				if ((UnityEngine.Object)_modal == (UnityEngine.Object)null)
				{
					_modal = GetComponent<global::PhoenixPoint.Common.View.ViewControllers.UIModal>();
					_modal.OnModalHide += ModalHideHandler;
				}
				HavenInfiltrateBriefMissionsData briefData = (HavenInfiltrateBriefMissionsData)_modal.Data;
				_briefData = briefData;
				if (_missionButtons == null)
				{
					InitMissionButtons();
				}
				SetAvailableMissions();
				// Requires at least one mission, because both this line and the next read element
				// 0.
				TabbingController.SelectedButton = _missionButtons[0].GetComponent<global::PhoenixPoint.Common.View.ViewControllers.PhoenixGeneralButton>();
				SetMissionData(_briefData.Missions[0]);
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}

		private void SetAvailableMissions()
		{
			// Hides every button, then binds the first Missions.Count buttons in order, so buttons
			// past that count stay hidden. There must be no more missions than buttons or the
			// indexer throws; for example, 3 buttons and 2 missions leave button 2 hidden.
			foreach (HavenInfiltrateMissionButton missionButton in _missionButtons)
			{
				missionButton.Hide();
			}
			for (int i = 0; i < _briefData.Missions.Count; i++)
			{
				_missionButtons[i].SetMissionButton(_briefData.Missions[i]);
			}
		}

		private void SetMissionData(GeoMission mission)
		{
			// Result always holds the mission last displayed, so the data object records the
			// player's latest pick.
			_briefData.Result = mission;
			// Looks up art for the haven owner's faction, then for this mission definition. If
			// either lookup misses, the ?. yields null and the zone's own art is used instead.
			ModalMissionObjectiveViewEntry modalMissionObjectiveViewEntry = MissionObjectivesView.FirstOrDefault((ModalMissionObjectivesView v) => v.Faction == mission.Site.Owner.Def)?.Missions.FirstOrDefault((ModalMissionObjectiveViewEntry e) => e.Mission == mission.MissionDef);
			if (modalMissionObjectiveViewEntry == null)
			{
				HavenZoneBackground.sprite = _briefData.Zone.GetZoneArt();
			}
			else
			{
				HavenZoneBackground.sprite = modalMissionObjectiveViewEntry.ObjectiveView;
			}
			MissionRewardDescription potentialReward = mission.GetPotentialReward();
			CommonMissionData.SetData(CommonResources, mission);
			TopBarInfo.Icon.sprite = _briefData.Haven.Site.Owner.Def.GeoFactionViewDef.DefaultBaseIconLarge;
			TopBarInfo.Title.text = mission.MissionName.Localize();
			TopBarInfo.Subtitle.text = _briefData.Haven.Site.LocalizedSiteName;
			LeaderInfo.LeaderName.text = _briefData.Haven.LeaderName;
			// Shows the leader's diplomacy value toward the viewing faction as a plain integer.
			int diplomacy = _briefData.Haven.Leader.Diplomacy.GetDiplomacy(_briefData.Haven.Site.GeoLevel.ViewerFaction);
			LeaderInfo.Attitude.text = diplomacy.ToString();
			FactionIcon.sprite = _briefData.Haven.Site.Owner.Def.GeoFactionViewDef.DefaultBaseIconLarge;
			AttitudeChangedInfo.SetAttitudes(potentialReward.DiplomacyChange);
			// The rewards panel is shown only for a non-null, non-empty resource pack, so a reward
			// that changes only diplomacy hides it.
			if (potentialReward.Resources != null && !potentialReward.Resources.IsEmpty)
			{
				Rewards.gameObject.SetActive(value: true);
				Rewards.Clean(true);
				Rewards.SetResources(potentialReward.Resources);
			}
			else
			{
				Rewards.gameObject.SetActive(value: false);
			}
			ObjectivesInfo.Objectives.text = mission.MissionDescription.Localize();
		}

		private void InitMissionButtons()
		{
			_missionButtons = new List<HavenInfiltrateMissionButton>();
			global::Base.UI.UIUtil.GetComponentsFromContainer(AvailableMissionsContainer.transform, _missionButtons);
			foreach (HavenInfiltrateMissionButton missionButton in _missionButtons)
			{
				missionButton.MissionSelected += OnMissionSelected;
			}
		}

		private void OnMissionSelected(GeoMission mission)
		{
			SetMissionData(mission);
		}
	}
}
