/*
 * Shows the mutation screen for a list of characters in the squad bay. PushState sets the
 * squad-bay lighting, the camera hint and the scene, and PopState reverts unconfirmed mutations
 * and restores the default lighting and camera. EnterState wires the actor-cycle and roster-tab
 * events and initialises the modules; ExitState unwires them. The actor-cycle module decides which
 * character is current, and the mutate module is told on each change. Cancel is offered to the
 * mutate module first, and the state is left only if the module does not take it.
 */
using Base.Cameras;
using Base.Core;
using Base.Input;
using Base.UI.MessageBox;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateMutate : GeoscapeViewState
    {
        protected override bool ProcessBackToPreviousState
        {
            get
            {
                return false;
            }
        }

        private UIModuleMutate _mutateModule
        {
            get
            {
                return _geoscapeModules.MutateModule;
            }
        }

        private UIModuleActorCycle _actorCycleModule
        {
            get
            {
                return _commonModules.ActorCycleModule;
            }
        }

        private UIModuleGeoSectionBar _sectionBarModule
        {
            get
            {
                return _geoscapeModules.GeoSectionBarModule;
            }
        }

        private UIModuleGeoRosterTabs _rosterTabsModule
        {
            get
            {
                return _geoscapeModules.GeoRosterTabsModule;
            }
        }

        private UIModuleInfoBar _resourcesModule
        {
            get
            {
                return _geoscapeModules.ResourcesModule;
            }
        }

        /// <summary>
        /// The characters are copied into a list right away, so the enumerable is read once.
        /// toCharacter may be null and is passed as the starting character to the actor cycle.
        /// </summary>
        public UIStateMutate(IEnumerable<GeoCharacter> characters, GeoCharacter toCharacter = null)
        {
            _initCharacter = toCharacter;
            _characters = characters.ToList<GeoCharacter>();
        }

        protected override void PushState()
        {
            // Points the camera hint at the squad bay before that scene is activated.
            base.Context.LightingManager.SetLighting(base.Context.Level.View.EditSolderLightingSettings, null, false);
            base.Context.CameraDirector.Hint(CameraDirectorHint.GeoscapeSoldierEdit, new CameraDirectorParams
            {
                Origin = base.Context.Level.SceneReferences.SquadBay
            });
            base.Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
        }

        protected override void EnterState()
        {
            base.Context.View.MainUILayer.SetActiveState("MutationScreen");
            base.Context.View.SetInputState("Mutate");
            Debug.Log("Geoscape UI State: UIStateMutate");
            this._actorCycleModule.OnCharacterChanged += this.CharacterChangedHandler;
            // Passing null sets no roster tab as selected on this screen.
            this._rosterTabsModule.SetTab(null);
            this._rosterTabsModule.SoldiersTabClicked += this.OnGeoRosterSoldiersTabClicked;
            this._rosterTabsModule.VehiclesTabClicked += this.OnGeoRosterVehiclesTabClicked;
            this._rosterTabsModule.AliensTabClicked += this.OnGeoRosterAliensTabClicked;
            // The actor cycle must be initialised before the mutate module, because the mutate
            // module is handed the cycle in its Init.
            this._actorCycleModule.Init(this._characters, this._initCharacter, base.Context);
            // Sets the cycle's tabbing mode to the cycle's mutation button.
            this._actorCycleModule.SetTabbingMode(_actorCycleModule.MutationButton);
            this._sectionBarModule.Init(base.Context, UIGeoSection.Roster);
            this._mutateModule.Init(base.Context, this._actorCycleModule);
            this._resourcesModule.Init(base.Context);
            this._resourcesModule.ShowGeoscapeOnlyResources();
            // Shows the starting character with updateData set. Tab visibility is then set
            // according to deployment mode.
            this.DisplaySoldier(this._initCharacter, true);
            ShowTabModules();
        }

        protected override void ExitState()
        {
            this._actorCycleModule.OnCharacterChanged -= this.CharacterChangedHandler;
            this._rosterTabsModule.SoldiersTabClicked -= this.OnGeoRosterSoldiersTabClicked;
            this._rosterTabsModule.VehiclesTabClicked -= this.OnGeoRosterVehiclesTabClicked;
            this._rosterTabsModule.AliensTabClicked -= this.OnGeoRosterAliensTabClicked;
            this._sectionBarModule.Deinit();
            this._resourcesModule.Done();
        }

        protected override void PopState()
        {
            // Unconfirmed mutations are reverted before the current character is redisplayed, so
            // the redisplay shows the reverted state.
            this._mutateModule.RevertUnconfirmedChanges();
            this._actorCycleModule.DisplaySoldier(this._actorCycleModule.CurrentCharacter, true, true, true);
            base.Context.CameraDirector.RemoveHint(CameraDirectorHint.GeoscapeSoldierEdit);
            base.Context.LightingManager.SetLighting(base.Context.Level.View.DefaultLightingSettings, null, false);
            Camera camera = GameUtl.GameComponent<CameraManager>().Camera;
            // The camera is switched off and on again within this one call.
            camera.enabled = false;
            camera.enabled = true;
        }

        /// <summary>
        /// Both arguments are ignored. The character comes from the actor cycle's CurrentCharacter,
        /// and the mutate module is updated before the soldier is redisplayed.
        /// </summary>
        private void CharacterChangedHandler(GeoTacUnit lastCharacter, bool initial)
        {
            this._mutateModule.OnNewCharacter(_actorCycleModule.CurrentCharacter);
            this.DisplaySoldier(_actorCycleModule.CurrentCharacter, true);
        }

        private void DisplaySoldier(GeoCharacter character, bool updateData = true)
        {
            this._actorCycleModule.DisplaySoldier(character, updateData, false, true);
        }

        /// <summary>
        /// A Cancel that the mutate module does not handle (it returns false) returns to the
        /// previous state. Cancel is consumed in either case. Any other event goes to the actor
        /// cycle, and it is consumed only if the cycle handles it.
        /// </summary>
        protected override bool OnInputEvent(InputEvent ev)
        {
            bool result;
            if (ev.Type == InputEventType.Pressed && ev.Name == "Cancel")
            {
                if (!this._mutateModule.OnCancelInputHandler())
                {
                    this.ToPreviousScreen();
                }
                result = true;
            }
            else if (this._actorCycleModule.OnInputEvent(ev))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        private void ToPreviousScreen()
        {
            this.SwitchToPreviousState();
        }

        /// <summary>
        /// The soldier and vehicle tabs go to the roster with the matching filter, and the alien
        /// tab goes to containment.
        /// </summary>
        private void OnGeoRosterSoldiersTabClicked()
        {
            base.Context.View.ToRosterState(GeoRosterFilterMode.Soldiers, false);
        }

        private void OnGeoRosterVehiclesTabClicked()
        {
            base.Context.View.ToRosterState(GeoRosterFilterMode.Vehicles, false);
        }

        private void OnGeoRosterAliensTabClicked()
        {
            base.Context.View.ToAlienContainmentState(true);
        }

        /// <summary>
        /// In deployment mode the section bar is made invisible (alpha 0), stops taking clicks and
        /// raycasts, and the roster filter buttons are hidden. Otherwise all three are restored.
        /// </summary>
        private void ShowTabModules()
        {
            bool SetInteractable = !Context.View.SetUiInDeploymentMode;

            _sectionBarModule.GetComponent<CanvasGroup>().interactable = SetInteractable;
            _sectionBarModule.GetComponent<CanvasGroup>().alpha = (SetInteractable) ? 1 : 0;
            _sectionBarModule.GetComponent<CanvasGroup>().blocksRaycasts = SetInteractable;
            _rosterTabsModule.ShowFilterButtons(SetInteractable);
        }

        private GeoCharacter _initCharacter;
        private List<GeoCharacter> _characters;
    }
}
