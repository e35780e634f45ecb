/*
 * Shows a haven's zones as facility items and turns a player's pick on a zone into a mission brief
 * and then deployment. Awake gathers the item controllers and subscribes to their events, and
 * SetHavenFacilities binds one item to each zone by index. Infiltrate and steal-aircraft picks
 * build a shared brief object, hide this screen and open the same brief modal, whose callback
 * reads the chosen mission back from that object. A defend pick opens an attack brief for the
 * site's active defense mission, and a confirm sends that mission to deployment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.HavenDetails
{
	public class HavenFacilityController : MonoBehaviour
	{
		/// <summary>
		/// Invoked when a modal is opened, and again if an infiltrate brief is closed without
		/// confirming.
		/// </summary>
		public Action OnShowScreen;
		public Action OnHideScreen;

		/// <summary>
		/// Only the direct children of each container are scanned in Awake, and only those with a
		/// HavenFacilityItemController are kept.
		/// </summary>
		public List<GameObject> HavenFacilityItemsContainers;
		public List<HavenFacilityItemController> FacilityItems;
		/// <summary>
		/// Used instead of FacilityItems when the haven has exactly four zones.
		/// </summary>
		public List<HavenFacilityItemController> SpecialFacility2x2CaseItems;

		private GeoscapeViewContext _context;
		private GeoSite _site;

		/// <summary>
		/// Passed to the brief modal and read back in OnInfiltrateBriefResult, so it must stay set
		/// while the modal is open.
		/// </summary>
		private HavenInfiltrateBriefMissionsData _missionData;

		private void Awake()
		{
			// Any list assigned in the inspector is replaced by the children found below.
			FacilityItems = new List<HavenFacilityItemController>();
			foreach (var facilityItemContainer in HavenFacilityItemsContainers)
			{
				foreach (Transform facilityItemContainerTransform in facilityItemContainer.transform)
				{
					var item = facilityItemContainerTransform.GetComponent<HavenFacilityItemController>();
					if (item != null) FacilityItems.Add(item);
				}
			}

			foreach (var facilityItem in FacilityItems)
			{
				// Refresh events re-run SetHavenFacilities with the context and site stored by its
				// last call.
				facilityItem.ForceHavenInfoRefresh += ForceHavenFacilityInfoRefresh;
				facilityItem.InfiltrateZoneSelected += OnInfiltrateZoneSelected;
				facilityItem.DefendZoneSelected += OnDefendZoneSelected;
				facilityItem.StealAircraftSelected += OnStealAircraftMissionSelected;
			}

			if (SpecialFacility2x2CaseItems.Count == 0)
				Debug.LogWarning("Missing special facility items elements in the Haven Details Interacion module.");
		}

		public void SetHavenFacilities(GeoscapeViewContext context, GeoSite site)
		{
			_context = context;
			_site = site;

			// Every item is hidden first, so items for zones the haven no longer has do not stay
			// visible.
			var haven = site.GetComponent<GeoHaven>();

			//Set all haven facilityItems status to unused
			foreach (var facilityItem in FacilityItems)
			{
				facilityItem.gameObject.SetActive(false);
			}

			var allHavenZones = haven.Zones.ToList();

			List<HavenFacilityItemController> currentFacilityItems = null;
			// Zone i is bound to item i, so the chosen list needs at least as many items as there
			// are zones; for four zones the special list gives items 0 to 3.
			if (allHavenZones.Count == 4)
			{
				//Special haven zone handling
				currentFacilityItems = SpecialFacility2x2CaseItems;
			}
			else
			{
				//All other types (2x2 and 3x3)
				currentFacilityItems = FacilityItems;
			}

			//Set all haven facilityItem that are used/purchased
			for (int zoneIndex = 0; zoneIndex < allHavenZones.Count; zoneIndex++)
			{
				SetHavenFacility(site, currentFacilityItems[zoneIndex], allHavenZones[zoneIndex]);
			}
		}

		private void SetHavenFacility(GeoSite site, HavenFacilityItemController facilityItem, GeoHavenZone havenZone)
		{
			facilityItem.gameObject.SetActive(true);
			facilityItem.SetFacilityItem(site, havenZone);
		}

		private void ForceHavenFacilityInfoRefresh()
		{
			SetHavenFacilities(_context, _site);
		}

		private void OnInfiltrateZoneSelected(GeoHavenZone zone)
		{
			var haven = _site.GetComponent<GeoHaven>();
			// Dummy missions are built only to fill the brief; the real mission is prepared after
			// a confirm.
			var missionDefs = haven.GetIncursionMissionsForZone(zone, _context.ViewerFaction);

			List<GeoMission> missions = haven.PrepareDummyMissions(missionDefs, zone);
			

			_missionData = new HavenInfiltrateBriefMissionsData()
			{
				Missions = missions,
				Haven = haven,
				Zone = zone,
				Result = null
			};

			OnHideScreen?.Invoke();
			_context.View.OpenModal(ModalType.HavenInfiltrateBrief, OnInfiltrateBriefResult, _missionData);
		}

		private void OnInfiltrateBriefResult(ModalResult result)
		{
			// A confirm with no chosen mission does nothing, and _missionData is kept.
			if (result == ModalResult.Confirm)
			{
				if (_missionData.Result != null)
				{
					// The mission is prepared from the brief's chosen definition and zone, then
					// deployed with the vehicle on this site.
					var mission = _site.GetComponent<GeoHaven>().PrepareHavenMission(_missionData.Result.MissionDef, _missionData.Zone, true);
					_context.View.ToDeploymentState(mission, _context.View.GetVehicleOnSite(_site), false);
					_missionData = null;
				}
			}
			else
			{
				OnShowScreen?.Invoke();
			}
		}
		private void OnDefendZoneSelected()
		{
			// The attack brief opens only for a haven defense mission; any other active mission is
			// ignored.
			if (_site.ActiveMission != null && _site.ActiveMission is GeoHavenDefenseMission)
			{
				OnHideScreen?.Invoke();
				_context.View.OpenModal(ModalType.GeoHavenAttackBrief, OnDefendZoneResult, _site.ActiveMission);
			}
		}

		private void OnStealAircraftMissionSelected(GeoHavenZone zone)
		{
			var haven = _site.GetComponent<GeoHaven>();
			// Wraps the haven's one available steal-aircraft mission in a list, so the infiltrate
			// brief and callback can handle it.
			List<GeoMission> missions = haven.PrepareDummyMissions(new List<TacMissionTypeDef>() { haven.GetAvailableStealAircraftMission() }, zone);

			_missionData = new HavenInfiltrateBriefMissionsData()
			{
				Missions = missions,
				Haven = haven,
				Zone = zone,
				Result = null
			};

			OnHideScreen?.Invoke();
			_context.View.OpenModal(ModalType.HavenInfiltrateBrief, OnInfiltrateBriefResult, _missionData);
		}


		private void OnDefendZoneResult(ModalResult result)
		{
			if (result != ModalResult.Confirm)
			{
				return;
			}
			_context.View.ToDeploymentState(_site.ActiveMission, _context.View.GetVehicleOnSite(_site), true);
			
		}

	}
}
