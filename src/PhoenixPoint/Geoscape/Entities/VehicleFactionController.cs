/*
 * Moves a faction-owned vehicle between sites without player input. When it stops at a site, it
 * waits a random number of hours from the def and then travels to the reachable site with the
 * highest positive weight. WaitForSiteMission instead holds it at a site until that site's mission
 * ends. _waitingAtSiteUpdateble marks a pending timed wait and _waitSiteMission a pending mission
 * wait. ProcessInstanceData must run before OnActorEnteredPlay for saved waits to restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities {

	[RequireComponent(typeof(GeoVehicle))]
	public class VehicleFactionController : DefineableBehavior, IActorLifecycleListener
	{
		public GeoVehicle Vehicle { get; private set; }

		public VehicleFactionControllerDef ControllerDef
		{
			get
			{
				return this.Def<VehicleFactionControllerDef>();
			}
		}

		private Timing Timing
		{
			get
			{
				return this.Vehicle.Timing;
			}
		}

		public event VehicleFactionController.SiteMissionWaitHandler OnWaitingSiteMissionEnded;

		private void OnVehicleArrived(GeoVehicle vehicle, bool justPassing)
		{
			// This is recorded even when the vehicle is only passing through, so the site's weight
			// is cut by LastVisitedSiteMultiplier next time.
			this._lastVisitedSited = vehicle.CurrentSite;
			// The subscription is dropped and the field cleared when the vehicle is at another
			// site, so the timed wait below is scheduled.
			if (this._waitSiteMission != null && vehicle.CurrentSite != this._waitSiteMission)
			{
				this._waitSiteMission.SiteMissionEnded -= new GeoSite.SiteChangedEventHandler<GeoMission>(this.OnSiteMissionEnded);
				this._waitSiteMission = null;
			}
			if (!justPassing && (!this._waitSiteMission))
			{
				TimeUnit waitTime = TimeUnit.FromHours(this.ControllerDef.SiteWaitHours.RandomValue());
				// The earlier timer is stopped first, so a new arrival replaces a pending timed
				// wait rather than adding a second one.
				IUpdateable waitingAtSiteUpdateble = this._waitingAtSiteUpdateble;
				if (waitingAtSiteUpdateble != null)
				{
					waitingAtSiteUpdateble.Stop(null);
				}
				this._waitingAtSiteUpdateble = this.Timing.Start(new TimingScheduler.UpdateCallback(this.RescheduleDestination), NextUpdate.After(waitTime), null);
			}
		}

		public void WaitForSiteMission(GeoSite site)
		{
			IUpdateable waitingAtSiteUpdateble = this._waitingAtSiteUpdateble;
			if (waitingAtSiteUpdateble != null)
			{
				waitingAtSiteUpdateble.Stop(null);
			}
			this._waitingAtSiteUpdateble = null;
			// The timed wait is dropped, and the vehicle stays until OnSiteMissionEnded runs or
			// until it arrives at another site.
			site.SiteMissionEnded += new GeoSite.SiteChangedEventHandler<GeoMission>(this.OnSiteMissionEnded);
			this._waitSiteMission = site;
		}

		private void OnSiteMissionEnded(GeoSite site, GeoMission mission)
		{
			// The handler unsubscribes itself, so it runs once. The vehicle is only sent on, and
			// the event only raised, if it is still parked at that site. Navigation is updated
			// before listeners are told.
			site.SiteMissionEnded -= new GeoSite.SiteChangedEventHandler<GeoMission>(this.OnSiteMissionEnded);
			this._waitSiteMission = null;
			if (!this.Vehicle.Travelling && this.Vehicle.CurrentSite == site)
			{
				this.UpdateNavigation();
				VehicleFactionController.SiteMissionWaitHandler onWaitingSiteMissionEnded = this.OnWaitingSiteMissionEnded;
				if (onWaitingSiteMissionEnded == null)
				{
					return;
				}
				onWaitingSiteMissionEnded(this.Vehicle, site, mission);
			}
		}

		private NextUpdate RescheduleDestination(Timing timing)
		{
			// This is cleared before UpdateNavigation, which would otherwise return early because
			// a wait still looks pending. Returning Never makes the callback run only once.
			this._waitingAtSiteUpdateble = null;
			this.UpdateNavigation();
			return NextUpdate.Never;
		}

		private void UpdateNavigation()
		{
			if (this.Vehicle.DestinationSites.Count > 0 || this._waitingAtSiteUpdateble != null)
			{
				return;
			}
			// OrderByDescending is stable, so on equal weights the earliest site in the reachable
			// list wins. A best weight of zero or less leaves the vehicle where it is.
			GeoSite geoSite = this.Vehicle.GetReachableSites(null).OrderByDescending((GeoSite s) => this.GetSiteVehicleDestinationWeight(s)).FirstOrDefault<GeoSite>();
			if (geoSite == null || this.GetSiteVehicleDestinationWeight(geoSite) <= 0)
			{
				Debug.Log(string.Format("No reachable destination found for vehicle {0} from faction {1}", this.Vehicle, this.Vehicle.Owner));
				return;
			}
			this.Vehicle.StartTravel(new List<GeoSite>
			{
				geoSite
			});
		}

		private int GetSiteVehicleDestinationWeight(GeoSite site)
		{
			// Example with SpecialZoneWeight 2000: a haven of population 500 with one special zone
			// scores 2500. At war with multiplier 2 it becomes 5000, halved to 2500 if it was the
			// last visited site. Casts truncate, so 2501 * 0.5 gives 1250. Sites that are neither
			// havens nor alien bases score 0 and are never chosen.
			int weight = 0;
			if (site.Type == GeoSiteType.Haven)
			{
				GeoHaven haven = site.GetComponent<GeoHaven>();
				weight += haven.Population;
				weight += haven.ZonesStats.SpecialZones * this.ControllerDef.SpecialZoneWeight;
				// The first test matches any same-owner vehicle at the site and does not exclude
				// this one; the second counts only other vehicles heading there.
				if (site.Vehicles.Any((GeoVehicle v) => v.Owner == this.Vehicle.Owner) || this.Vehicle.Owner.Vehicles.Any((GeoVehicle v) => v != this.Vehicle && v.FinalDestination == site))
				{
					weight = (int)(weight * this.ControllerDef.OtherVehiclesMultiplier);
				}
				if (site.Owner != this.Vehicle.Owner)
				{
					PartyDiplomacyState diplomacyState = this.Vehicle.Owner.Diplomacy.GetDiplomacyState(site.Owner);
					if (diplomacyState == PartyDiplomacyState.Conflict)
					{
						weight = (int)(weight * this.ControllerDef.FactionInWarWeightMultiplier);
					}
					else
					{
						weight = (int)(weight * this.ControllerDef.FactionNotInWarWeightMultiplier);
					}
				}
			}
			else if (site.Type == GeoSiteType.AlienBase)
			{
				weight += this.ControllerDef.AlienBaseWeight;
			}
			if (site == this._lastVisitedSited)
			{
				weight = (int)(weight * this.ControllerDef.LastVisitedSiteMultiplier);
			}
			return weight;
		}

		public void OnActorEnteredPlay(ActorComponent actor)
		{
			this.Vehicle = (GeoVehicle)actor;
			this.Vehicle.ArrivedAtDestinationEvent += new GeoVehicle.VehicleArrivedEventHandler(this.OnVehicleArrived);
			VehicleFactionController.InstanceData instanceData = this._instanceData;
			if (instanceData == null)
			{
				return;
			}
			// Restarts the saved timer at its recorded time; Never means no timed wait was pending
			// when the state was saved.
			if (instanceData.WaitingUpdateTime != NextUpdate.Never)
			{
				this._waitingAtSiteUpdateble = this.Timing.Start(new TimingScheduler.UpdateCallback(this.RescheduleDestination), this._instanceData.WaitingUpdateTime, null);
			}
			// The Unity bool conversion also skips a site that has been destroyed.
			if (this._instanceData.WaitForSiteMission)
			{
				this.WaitForSiteMission(this._instanceData.WaitForSiteMission);
			}
		}

		public void OnActorExitedPlay(ActorComponent actor)
		{
			// Removes the arrival subscription, the timer and the mission subscription, so none of
			// them calls back after the vehicle leaves play.
			this.Vehicle.ArrivedAtDestinationEvent -= new GeoVehicle.VehicleArrivedEventHandler(this.OnVehicleArrived);
			IUpdateable waitingAtSiteUpdateble = this._waitingAtSiteUpdateble;
			if (waitingAtSiteUpdateble != null)
			{
				waitingAtSiteUpdateble.Stop(null);
			}
			this._waitingAtSiteUpdateble = null;
			if (this._waitSiteMission != null)
			{
				this._waitSiteMission.SiteMissionEnded -= new GeoSite.SiteChangedEventHandler<GeoMission>(this.OnSiteMissionEnded);
			}
		}

		public void OnActorInitialized(ActorComponent actor)
		{
		}

		public InstanceData RecordInstanceData()
		{
			NextUpdate? nextUpdate;
			// A missing timer is saved as Never, which OnActorEnteredPlay reads as no pending
			// wait.
			if (this._waitingAtSiteUpdateble == null)
			{
				nextUpdate = null;
			}
			else
			{
				nextUpdate = this._waitingAtSiteUpdateble.NextUpdate;
			}
			return new VehicleFactionController.InstanceData
			{
				WaitingUpdateTime = (nextUpdate ?? NextUpdate.Never),
				LastVisitedSite = this._lastVisitedSited,
				WaitForSiteMission = this._waitSiteMission
			};
		}

		public void ProcessInstanceData(VehicleFactionController.InstanceData data)
		{
			// The data is kept for OnActorEnteredPlay, which restarts the waits; the last visited
			// site is applied at once.
			this._instanceData = data;
			this._lastVisitedSited = data.LastVisitedSite;
		}

		private GeoSite _lastVisitedSited;

		private IUpdateable _waitingAtSiteUpdateble;

		private GeoSite _waitSiteMission;

		private VehicleFactionController.InstanceData _instanceData;

		[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
		public class InstanceData
		{
			public NextUpdate WaitingUpdateTime;

			public GeoSite LastVisitedSite;

			public GeoSite WaitForSiteMission;
		}

		public delegate void SiteMissionWaitHandler(GeoVehicle vehicle, GeoSite site, GeoMission mission);
	}
}
