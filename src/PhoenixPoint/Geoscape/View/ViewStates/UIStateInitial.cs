/*
 * Runs as the first geoscape UI state. It sets the idle UI with no input and shows the geoscape
 * scene. While world setup is running it hands straight over to the simulation state. Otherwise it
 * makes sure an actor is selected, trying these in turn: a vehicle at the site of a completed
 * mission, then any vehicle, then the mission site itself, then an inspected site. It starts asset
 * loading if nothing is loaded yet and replaces the state stack with the state that suits the
 * selected actor. After that it shows a mission outcome, queues replenishment, or opens a mission
 * briefing.
 */
using System;
using System.Linq;
using Base.Input;
using Base.Cameras;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewStates;
using UnityEngine;
using UnityEngine.UI;
using Base.Core;
using Base.UI;
using Base.UI.MessageBox;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
	public class UIStateInitial : GeoscapeViewState
	{
		public UIStateInitial(UIStateInitial.Params prms)
		{
			_params = prms;
		}

		protected override void EnterState()
		{
			base.Context.View.MainUILayer.SetActiveState("Idle");
			base.Context.View.SetInputState("None");
			base.Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.Geoscape);
			Debug.Log("Geoscape UI State: Idle (Initial)");
			if (base.Context.Level.WorldSetupRunning)
			{
				// ClearStackAndPush puts the simulation state in place of the whole stack, and the
				// return skips every selection and modal step below.
				this.SwitchToState(new UIStateSimulation(), StateStackAction.ClearStackAndPush);
				return;
			}
			if (this._params != null)
			{
				GeoMission completedMission = this._params.CompletedMission;
				if (completedMission != null)
				{
					// Prefers a viewer vehicle parked at the completed mission's site. If there is
					// none, it takes the faction's first vehicle. Only when the faction has no
					// vehicles at all is the site itself selected.
					GeoVehicle geoVehicle = (from veh in base.Context.ViewerFaction.Vehicles
					where veh.CurrentSite == completedMission.Site
					select veh).FirstOrDefault<GeoVehicle>();
					geoVehicle = (geoVehicle ?? base.Context.ViewerFaction.Vehicles.FirstOrDefault<GeoVehicle>());
					if (geoVehicle != null)
					{
						base.Context.View.SetSelectedActor(geoVehicle, SelectActorCameraChaseMode.InstantCameraChase);
					}
					else
					{
						base.Context.View.SetSelectedActor(completedMission.Site, SelectActorCameraChaseMode.InstantCameraChase);
					}
				}
				// Runs after the completed-mission block, so when both flags are set this
				// selection replaces the one made above. First throws if the faction has no
				// vehicles, so this path needs at least one.
				if (this._params.LevelInitializing)
				{
					GeoVehicle selectedActor = base.Context.ViewerFaction.Vehicles.First<GeoVehicle>();
					base.Context.View.SetSelectedActor(selectedActor, SelectActorCameraChaseMode.InstantCameraChase);
				}
			}
			// Reached when there are no params, or when neither branch selected anything. The
			// order is the first vehicle, then the first site the viewer faction has inspected. If
			// both are missing, the view is put into its nothing state before the exception is
			// thrown.
			if (base.Context.View.SelectedActor == null)
			{
				GeoActor fallbackActor = base.Context.ViewerFaction.Vehicles.FirstOrDefault<GeoVehicle>();
				if (fallbackActor == null)
				{
					fallbackActor = 
						(from site in base.Context.ViewerFaction.Sites
						where site.GetInspected(base.Context.ViewerFaction)
						select site).FirstOrDefault<GeoSite>();
				}
				if (fallbackActor == null)
				{
					base.Context.View.SetNothingState();
					throw new InvalidOperationException(string.Format("Viewer faction {0} does not have vehicles and bases", base.Context.ViewerFaction));
				}
				// Unlike the earlier selections, this one lets the camera decide whether it needs
				// to chase the actor instead of forcing an instant chase.
				base.Context.View.SetSelectedActor(fallbackActor, SelectActorCameraChaseMode.DetermineIfChaseIsNeeded);
			}
			// Loading of every item root starts only when the loader reports zero loaded items, so
			// a later entry into this state does not start it again.
			if (base.Context.AssetsLoader.LoadedCount == 0)
			{
				base.Context.AssetsLoader.StartLoadingRoots(base.Context.View.GetAllItemsToBeLoaded(true, true, true, true), this, null);
			}
			GeoscapeViewState geoscapeViewState = base.Context.View.GetProperViewStateForSelectedActor(base.Context.View.SelectedActor, false);
			// EnterState carries on after this switch. The outcome modals and briefing below are
			// opened once the stack already holds the actor's state.
			this.SwitchToState(geoscapeViewState, StateStackAction.ClearStackAndPush);
			if (this._params != null && this._params.CompletedMission != null)
			{
				GeoMission completedMission = this._params.CompletedMission;
				// The first matching mission type wins. Custom missions trigger their own outcome
				// encounter instead of a modal, and all five infiltration mission types share a
				// single outcome modal. Any other mission type opens nothing here.
				if (completedMission is GeoHavenDefenseMission)
				{
					base.Context.View.OpenModal(ModalType.GeoHavenAttackOutcome, null, completedMission);
				}
				else if (completedMission is GeoScavengingMission)
				{
					base.Context.View.OpenModal(ModalType.GeoScavengeOutcome, null, completedMission);
				}
				else if (completedMission is GeoAmbushMission)
				{
					base.Context.View.OpenModal(ModalType.GeoAmbushOutcome, null, completedMission);
				}
				else if (completedMission is GeoAlienBaseMission)
				{
					base.Context.View.OpenModal(ModalType.GeoAlienBaseOutcome, null, completedMission);
				}
				else if (completedMission is GeoPhoenixBaseDefenseMission)
				{
					base.Context.View.OpenModal(ModalType.GeoPhoenixBaseDefenseOutcome, null, completedMission);
				}
				else if (completedMission is GeoCustomMission)
				{
					GeoCustomMission customMission = (GeoCustomMission)completedMission;
					customMission.TriggerOutcomeEncounter();
				}
				else if (completedMission is GeoStealResourcesFromHavenMission || completedMission is GeoSabotageZoneMission || completedMission is GeoStealResearchMission || completedMission is GeoStealAircraftMission || completedMission is GeoAssassinateHavenLeaderMission)
				{
					base.Context.View.OpenModal(ModalType.HavenInfiltrateOutcome, null, completedMission);
				}
				// Replenishment is queued only when the viewer is the Phoenix faction and at least
				// one item is reported missing.
				GeoPhoenixFaction geoPhoenixFaction = base.Context.ViewerFaction as GeoPhoenixFaction;
				if (geoPhoenixFaction != null && geoPhoenixFaction.GetMissingItems().Any<PostmissionReplenishManager.MissingItems>())
				{
					base.Context.View.QueueReplenishState();
					return;
				}
			}
			else if (base.Context.View.SelectedActor is GeoVehicle)
			{
				GeoVehicle selectedVehicle = (GeoVehicle)base.Context.View.SelectedActor;
				if (!selectedVehicle.Travelling && selectedVehicle.CurrentSite.ActiveMission != null)
				{
					base.Context.View.ShowMissionBriefing(selectedVehicle.CurrentSite.ActiveMission, selectedVehicle);
				}
			}
		}

		private readonly UIStateInitial.Params _params;

		/// <summary>
		/// Options that callers pass into the constructor. A null Params skips the
		/// completed-mission and level-initializing steps.
		/// </summary>
		public class Params
		{
			public bool LevelInitializing;

			public GeoMission CompletedMission;

			public TacMissionResult CompletedMissionResult;
		}
	}
}
