/*
 * Shows the Phoenix faction's captured aliens in a roster inside the squad bay scene, where each
 * one can be inspected, killed or dismantled for resources. PushState and PopState set up and
 * restore the squad bay lighting, camera hint and scene. EnterState and ExitState attach and
 * detach the UI modules' event handlers. Picking a roster slot and cycling actors both select the
 * same unit and refresh the displayed dismantle yields. Killing or dismantling acts on the faction
 * and then switches the view to the alien containment state, while the soldier and vehicle tabs
 * switch to the general roster state.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Cameras;
using Base.Core;
using Base.Input;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateRosterAliens : GeoscapeViewState
    {
        private UIModuleGeneralPersonelRoster _geoRosterModule => _geoscapeModules.GeneralPersonelRosterModule;

        private UIModuleGeoSectionBar _sectionBarModule => _geoscapeModules.GeoSectionBarModule;

        private UIModuleActorCycle _actorCycleModule => _commonModules.ActorCycleModule;

        private UIModuleGeoRosterTabs _rosterTabsModule => _geoscapeModules.GeoRosterTabsModule;

        private UIModuleInfoBar _infoBar => _geoscapeModules.ResourcesModule;

        private GeoPhoenixFaction _phoenixFaction;

        /// <summary>
        /// Holds a copy of the faction's captured units, taken with ToList on each EnterState, so
        /// later changes to the faction's list do not show here until the state is entered again;
        /// index 0 is the default selection.
        /// </summary>
        private List<GeoTacUnit> _aliens = new List<GeoTacUnit>();

        /// <summary>
        /// Overridden to false, so leaving this state goes through the close button and the Cancel
        /// handling in OnInputEvent.
        /// </summary>
        protected override bool ProcessBackToPreviousState => false;

        /// <summary>
        /// Passed to the roster Init and the tab module, and used again when a container transfer
        /// reopens the roster, so those views stay on the aliens filter.
        /// </summary>
        private GeoRosterFilterMode _preferableFilterMode =GeoRosterFilterMode.Aliens;

        public UIStateRosterAliens()
        {
            _aliens.Clear();
        }

        /// <summary>
        /// Undone in PopState, which removes the same camera hint and restores the default
        /// lighting.
        /// </summary>
        protected override void PushState()
        {
            Context.LightingManager.SetLighting(Context.Level.View.EditSolderLightingSettings, null);
            Context.CameraDirector.Hint(CameraDirectorHint.GeoscapeSoldierEdit, new CameraDirectorParams
            {
                Origin = Context.Level.SceneReferences.SquadBay
            });
            Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
        }

        /// <summary>
        /// The faction and the alien list are read first because the roster and actor cycle modules
        /// are initialised with _aliens.
        /// </summary>
        protected override void EnterState()
        {
            this.Context.View.MainUILayer.SetActiveState("GeoRosterAliens");
            this.Context.View.SetInputState("GeoRosterAliens");
            Debug.Log("Geoscape UI State: GeoRosterAliens");
            // The viewer faction is expected to be a GeoPhoenixFaction, because CapturedUnits is
            // read from it on the next line.
            this._phoenixFaction = this.Context.ViewerFaction as GeoPhoenixFaction;
            this._aliens = this._phoenixFaction.CapturedUnits.ToList();

            this._geoRosterModule.ScrollController.Init(this.Context.Input);
            this._infoBar.Init(this.Context);
            // Becomes null when the selected actor is not a character container.
            IGeoCharacterContainer preselectedContainer = this.Context.View.SelectedActor as IGeoCharacterContainer;
            this._geoRosterModule.Init(this.Context, this._aliens, preselectedContainer, _preferableFilterMode, RosterSelectionMode.SingleSelect);
            this._geoRosterModule.CloseButton.onClick.AddListener(new UnityAction(this.ToPreviousScreen));
            this._geoRosterModule.OnSlotSelected += new System.Action<GeoRosterItem>(this.OnRosterSlotSelected);
            this._sectionBarModule.Init(this.Context, UIGeoSection.Roster);
            
            // The first captured alien is the starting unit; with no captives the cycle gets an
            // empty list and no current unit.
            if (this._aliens.Count > 0)
            {
                this._actorCycleModule.Init(this._aliens, this._aliens[0], this.Context);
            }
            else
            {
                this._actorCycleModule.Init(this._aliens, null, this.Context);
            }
            
            this._actorCycleModule.OnCharacterChanged += new UIModuleActorCycle.CharacterChanged(this.OnActorCycled);

            _actorCycleModule.SetTabbingMode(null);
            // These subscriptions, like the others added here, are removed in ExitState so that
            // entering the state again does not add duplicate handlers.
            _actorCycleModule.DismantleForFood.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(OnDismantleForFood);
            _actorCycleModule.DismantleForMutagens.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(OnDismantleForMutagens);

            if (_aliens.Count > 0)
            {
                this._geoRosterModule.SetSelectSlot(_aliens[0]);
            }
            else
            {
                this._geoRosterModule.SetSelectSlot((GeoRosterItem)null);
            }
            
            // Only slots of the alien containment item type expose KillAlien. The slots are
            // created by the roster Init above, so this loop has to run after it.
            foreach (GeoRosterAlienContainmentItem slot in this._geoRosterModule.Slots.OfType<GeoRosterAlienContainmentItem>())
            {
                slot.KillAlien += new System.Action<GeoRosterAlienContainmentItem>(this.OnKillAlien);
            }
            
            this._sectionBarModule.Init(this.Context, UIGeoSection.Roster);
            this._rosterTabsModule.CheckAvailableTabs(this.Context);
            this._rosterTabsModule.SetTab(_preferableFilterMode);
            this._rosterTabsModule.SoldiersTabClicked += new System.Action(this.OnSoldiersTabClicked);
            this._rosterTabsModule.VehiclesTabClicked += new System.Action(this.OnVehiclesTabClicked);
            this._rosterTabsModule.AliensTabClicked += new System.Action(this.OnAliensTabClicked);

            // With no captives, DisplaySoldier(null, ...) is called in place of DisplayUnit, so no
            // unit is shown.
            if (_aliens.Count > 0)
            {
                _actorCycleModule.DisplayUnit(_aliens[0], true);
            }
            else
            {
                _actorCycleModule.DisplaySoldier(null, true, true, true);
            }

            // Each yield is DeploymentCost multiplied by the faction def's conversion factor; for
            // example, a cost of 10 with a factor of 2 shows "20". With no captives the texts are
            // not set here.
            if (_aliens.Count > 0)
            {
                _actorCycleModule.DismantleForMutagensResourcesText.text = (this._aliens[0].DeploymentCost * Context.Level.PhoenixFactionDef.DeploymentCostToMutagens).ToString();
                _actorCycleModule.DismantleForFoodResourcesText.text = (this._aliens[0].DeploymentCost * Context.Level.PhoenixFactionDef.DeploymentCostToSupplies).ToString();
            }
            this.ShowTabModules();
        }

        protected override void ExitState()
        {
            this._geoRosterModule.CloseButton.onClick.RemoveListener(new UnityAction(this.ToPreviousScreen));
            this._geoRosterModule.OnSlotSelected -= new System.Action<GeoRosterItem>(this.OnRosterSlotSelected);
            this._sectionBarModule.Deinit();

            foreach (GeoRosterAlienContainmentItem slot in this._geoRosterModule.Slots.OfType<GeoRosterAlienContainmentItem>())
            {
                slot.KillAlien -= new System.Action<GeoRosterAlienContainmentItem>(this.OnKillAlien);
            }
            
            this._actorCycleModule.OnCharacterChanged -= new UIModuleActorCycle.CharacterChanged(this.OnActorCycled);
            this._rosterTabsModule.SoldiersTabClicked -= new System.Action(this.OnSoldiersTabClicked);
            this._rosterTabsModule.VehiclesTabClicked -= new System.Action(this.OnVehiclesTabClicked);
            this._rosterTabsModule.AliensTabClicked -= new System.Action(this.OnAliensTabClicked);
            this._actorCycleModule.DismantleForFood.PointerClicked -= new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.OnDismantleForFood);
            this._actorCycleModule.DismantleForMutagens.PointerClicked -= new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.OnDismantleForMutagens);
            this._infoBar.Done();
        }

        protected override void PopState()
        {
            Context.CameraDirector.RemoveHint(CameraDirectorHint.GeoscapeSoldierEdit);
            Context.LightingManager.SetLighting(Context.Level.View.DefaultLightingSettings, null);
            var camera = GameUtl.GameComponent<CameraManager>().Camera;
            camera.enabled = false;
            camera.enabled = true;
        }

        /// <summary>
        /// On a Cancel press the roster module may consume the input first (for example, to close
        /// something of its own). If it does not, the view state is reset. The event counts as
        /// handled in both cases, and every other input returns false.
        /// </summary>
        protected override bool OnInputEvent(InputEvent ev)
        {
            bool result = false;
            if (ev.Type == InputEventType.Pressed && ev.Name == "Cancel")
            {
                bool handled = _geoRosterModule.OnCancelInputHandler();
                if (!handled)
                {
                    Context.View.ResetViewState();
                }
                result = true;
            }
            return result;
        }

        private void ToPreviousScreen()
        {
            this.SwitchToPreviousState();
        }

        /// <summary>
        /// Keeps the actor cycle on the unit of the clicked slot and recomputes both yields with
        /// the same formula used in EnterState.
        /// </summary>
        private void OnRosterSlotSelected(GeoRosterItem item)
        {
            this._actorCycleModule.SelectSoldier(item.GeoTacUnit, false);
            this._actorCycleModule.DisplayUnit(item.GeoTacUnit, true);
            _actorCycleModule.DismantleForMutagensResourcesText.text = (item.GeoTacUnit.DeploymentCost * Context.Level.PhoenixFactionDef.DeploymentCostToMutagens).ToString();
            _actorCycleModule.DismantleForFoodResourcesText.text = (item.GeoTacUnit.DeploymentCost * Context.Level.PhoenixFactionDef.DeploymentCostToSupplies).ToString();
        }

        /// <summary>
        /// Removes the selected slot's character from the source and then adds it to the
        /// destination. The roster state is then rebuilt with the aliens filter so the lists show
        /// the move.
        /// </summary>
        private void OnInitiatedTransferBetweenContainers(IGeoCharacterContainer source, IGeoCharacterContainer destination)
        {
            source.RemoveCharacter(_geoRosterModule.SelectedSlot.Character);
            destination.AddCharacter(_geoRosterModule.SelectedSlot.Character);
            this.Context.View.ToRosterState(this._preferableFilterMode);
        }


        /// <summary>
        /// Reads the cycle module's CurrentGeoTacUnit rather than the character argument, moves the
        /// roster selection to it and refreshes the display and yields.
        /// </summary>
        private void OnActorCycled(GeoTacUnit character, bool initial)
        {
            _geoRosterModule.SetSelectSlot(_actorCycleModule.CurrentGeoTacUnit);
            _actorCycleModule.DisplayUnit(_actorCycleModule.CurrentGeoTacUnit, true);
            _actorCycleModule.DismantleForMutagensResourcesText.text = (_actorCycleModule.CurrentGeoTacUnit.DeploymentCost * Context.Level.PhoenixFactionDef.DeploymentCostToMutagens).ToString();
            _actorCycleModule.DismantleForFoodResourcesText.text = (_actorCycleModule.CurrentGeoTacUnit.DeploymentCost * Context.Level.PhoenixFactionDef.DeploymentCostToSupplies).ToString();


        }

        /// <summary>
        /// Leaves this state for the general roster, filtered to soldiers.
        /// </summary>
        private void OnSoldiersTabClicked()
        {
            this.Context.View.ToRosterState(GeoRosterFilterMode.Soldiers);
        }

        private void OnVehiclesTabClicked()
        {
            this.Context.View.ToRosterState(GeoRosterFilterMode.Vehicles);
        }

        private void OnAliensTabClicked()
        {
        }

        /// <summary>
        /// In deployment mode the section bar is hidden, made non-interactive and stops blocking
        /// raycasts, and the roster filter buttons are hidden as well.
        /// </summary>
        private void ShowTabModules()
        {
            bool showSections = !this.Context.View.SetUiInDeploymentMode;
            this._sectionBarModule.GetComponent<CanvasGroup>().interactable = showSections;
            this._sectionBarModule.GetComponent<CanvasGroup>().alpha = (float)(showSections ? 1 : 0);
            this._sectionBarModule.GetComponent<CanvasGroup>().blocksRaycasts = showSections;
            this._rosterTabsModule.ShowFilterButtons(showSections);
        }

        /// <summary>
        /// After the faction kills the unit, the view moves to the alien containment state rather
        /// than updating _aliens in place.
        /// </summary>
        private void OnKillAlien(GeoRosterAlienContainmentItem item)
        {
            _phoenixFaction.KillCapturedUnit(item.GeoTacUnit);
            Context.View.ToAlienContainmentState();
        }

        /// <summary>
        /// Harvests the unit currently shown in the actor cycle for supplies, then moves to the
        /// alien containment state.
        /// </summary>
        private void OnDismantleForFood()
        {
            _phoenixFaction.HarvestCapturedUnit(_actorCycleModule.CurrentGeoTacUnit, ResourceType.Supplies);
            Context.View.ToAlienContainmentState();
        }

        /// <summary>
        /// Same as OnDismantleForFood, but the resource is mutagen.
        /// </summary>
        private void OnDismantleForMutagens()
        {
            _phoenixFaction.HarvestCapturedUnit(_actorCycleModule.CurrentGeoTacUnit, ResourceType.Mutagen);
            Context.View.ToAlienContainmentState();
        }
    }
}
