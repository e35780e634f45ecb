/*
 * Drives the squad-bay screen for spending a soldier's progression. PushState selects the starting
 * character and sets the soldier-edit lighting, camera hint and scene, and PopState restores the
 * default lighting and camera. EnterState subscribes to the actor cycle, progression module and
 * roster tab events, and ExitState unsubscribes from them. ExitState commits pending stat changes
 * unless an ability or dual-class confirmation modal was requested since the last entry. Switching
 * characters, cancelling and confirming a purchase all commit changes through the progression
 * module.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Cameras;
using Base.Core;
using Base.Input;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateCharacterProgression : GeoscapeViewState
    {
        /// <summary>
        /// Copied into a new list at construction, so later changes to the source sequence are not
        /// seen.
        /// </summary>
        private List<GeoCharacter> _characters;
        private GeoCharacter _selectedCharacter;
        /// <summary>
        /// Set when the ability-purchase or dual-class modal is requested, and cleared only in
        /// EnterState. While it is set, ExitState skips its commit.
        /// </summary>
        private bool _confirmationDialogRequest;

        protected override bool ProcessBackToPreviousState => false;

        private UIModuleCharacterProgression _characterProgressionModule => _geoscapeModules.CharacterProgressionModule;
        private UIModuleActorCycle _actorCycleModule => _commonModules.ActorCycleModule;
        private UIModuleGeoSectionBar _sectionBarModule => _geoscapeModules.GeoSectionBarModule;
        private UIModuleGeoRosterTabs _rosterTabsModule => _geoscapeModules.GeoRosterTabsModule;

        public UIStateCharacterProgression(IEnumerable<GeoCharacter> characters, GeoCharacter selectedCharacter)
        {
            _selectedCharacter = selectedCharacter;
            _characters = characters.ToList();
        }

        protected override void PushState()
        {
            // Selecting before the scene is shown clears the character's new-level flag and loads
            // its progression into the module.
            SelectCharacterProgression(_selectedCharacter);
            Context.LightingManager.SetLighting(Context.Level.View.EditSolderLightingSettings, null);
            Context.CameraDirector.Hint(CameraDirectorHint.GeoscapeSoldierEdit, new CameraDirectorParams
            {
                Origin = Context.Level.SceneReferences.SquadBay
            });
            Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("CharacterProgression");
            Context.View.SetInputState("CharacterProgression");
            Debug.Log("Geoscape UI State: CharacterProgression");

            _actorCycleModule.OnCharacterChanged += OnCycleCharacter;
            _characterProgressionModule.AbilityBoughtConfirmation += OnAbilityBoughtConfirmation;
            _characterProgressionModule.DualClassSelectionHandler += OnSelectSecondaryClass;
            _characterProgressionModule.CloseProgression += OnCloseProgressionClicked;
            _actorCycleModule.Init(_characters, _selectedCharacter, Context);
            _actorCycleModule.SetTabbingMode(_actorCycleModule.ProgressButton);
            _sectionBarModule.Init(Context, UIGeoSection.Roster);
            _rosterTabsModule.SetTab(null);
            _rosterTabsModule.SoldiersTabClicked += OnGeoRosterSoldiersTabClicked;
            _rosterTabsModule.VehiclesTabClicked += OnGeoRosterVehiclesTabClicked;
            _rosterTabsModule.AliensTabClicked += OnGeoRosterAliensTabClicked;
            // Reset on every entry, so a modal requested during an earlier visit does not suppress
            // this visit's commit.
            _confirmationDialogRequest = false;
            ShowTabModules();
            _actorCycleModule.RenameEnabled = true;
        }


        protected override void ExitState()
        {
            _actorCycleModule.OnCharacterChanged -= OnCycleCharacter;
            _characterProgressionModule.AbilityBoughtConfirmation -= OnAbilityBoughtConfirmation;
            _characterProgressionModule.DualClassSelectionHandler -= OnSelectSecondaryClass;
            _characterProgressionModule.CloseProgression -= OnCloseProgressionClicked;
            _rosterTabsModule.SoldiersTabClicked -= OnGeoRosterSoldiersTabClicked;
            _rosterTabsModule.VehiclesTabClicked -= OnGeoRosterVehiclesTabClicked;
            _rosterTabsModule.AliensTabClicked -= OnGeoRosterAliensTabClicked;
            _sectionBarModule.Deinit();

            // Modal handlers decide the outcome themselves: ConfirmationHandler commits or clears
            // the bought ability.
            if (!_confirmationDialogRequest)
            {
                _characterProgressionModule.CommitStatChanges();
            }
        }

        protected override void PopState()
        {
            Context.CameraDirector.RemoveHint(CameraDirectorHint.GeoscapeSoldierEdit);
            Context.LightingManager.SetLighting(Context.Level.View.DefaultLightingSettings, null);

            // [PP-594] Force aircraft recamera after returning from edit soldier mode.
            var camera = GameUtl.GameComponent<Base.Cameras.CameraManager>().Camera;
            camera.enabled = false;
            camera.enabled = true;
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            // Cancel is taken before the actor cycle module sees the event. Other input goes to
            // that module and is handled only if it says so.
            if (ev.Type == InputEventType.Pressed && ev.Name == "Cancel")
            {
                OnCancel();
                return true;
            }

            if (_actorCycleModule.OnInputEvent(ev))
                return true;
            
            return false;
        }

        protected override void OnCancel()
        {
            // Commits only when the module reports changes, then leaves the screen either way.
            if (_characterProgressionModule.IsCharacterChanged())
            {
                _characterProgressionModule.CommitStatChanges();
            }
            ToPreviousScreen();
        }


        private void SelectCharacterProgression(GeoCharacter character)
        {
            _selectedCharacter = character;
            // Viewing a character marks its new level as seen.
            _selectedCharacter.LevelProgression.HasNewLevel = false;
            _characterProgressionModule.SetCharacterProgression(Context.ViewerFaction, _selectedCharacter);
            _actorCycleModule.DisplaySoldier(_selectedCharacter, true, true, true);
        }

        /// <summary>
        /// The arguments are ignored. Pending changes on the outgoing character are committed
        /// before the module's current character is selected.
        /// </summary>
        void OnCycleCharacter(GeoTacUnit lastCharacter, bool initial = false)
        {
            if (_characterProgressionModule.IsCharacterChanged())
            {
                _characterProgressionModule.CommitStatChanges();
            }
            SelectCharacterProgression(_actorCycleModule.CurrentCharacter);
        }

        private void OnSelectSecondaryClass()
        {
            _confirmationDialogRequest = true;
            // Offers every faction specialization except the soldier's main one. For example, with
            // A, B and C available and A as main, the picker lists B and C.
            var availableSpecDefs = Context.ViewerFaction.AvailableCharacterSpecializations
                .Where(p => p != _selectedCharacter.Progression.MainSpecDef).ToList();

            var modalData = new SelectSpecializationDataBind.Data
            {
                AvailableSpecs = availableSpecDefs,
                SelectedSpec = null
            };

            // The lambda captures modalData, so the close handler reads the SelectedSpec that the
            // picker wrote into that same object.
            Context.View.OpenModal(
                Common.Utils.ModalType.DualClassPicker, 
                (res) => OnDualClassPickerClosed(res, modalData), 
                modalData);
        }

        void OnDualClassPickerClosed(Common.Utils.ModalResult res, SelectSpecializationDataBind.Data modalData)
        {
            // Confirm applies the chosen specialization and refreshes the soldier panel. Any other
            // result cancels the pending dual-class choice.
            if (res == Common.Utils.ModalResult.Confirm)
            {
                _characterProgressionModule.ChoseSecondSpecialization(modalData.SelectedSpec);
                _actorCycleModule.RefreshSoldierInfo();
            }
            else
            {
                _characterProgressionModule.CancelDualSpecSelection();
            }
        }

        private void OnAbilityBoughtConfirmation(AbilityTrackSlot abilitySlot)
        {
            _confirmationDialogRequest = true;
            ConfirmBuyAbilityDataBind.Data modalData = new ConfirmBuyAbilityDataBind.Data
            {
                Progression = _selectedCharacter.Progression,
                AbilitySlot = abilitySlot
            };

            Context.View.OpenModal(
                Common.Utils.ModalType.CharacterProgressionConfirmCharacter, 
                ConfirmationHandler,
                modalData);
        }

        private void ConfirmationHandler(Common.Utils.ModalResult res)
        {
            // On confirm the ability is bought and committed at once, then the stats are
            // refreshed. Any other result discards the pending purchase.
            if (res == Common.Utils.ModalResult.Confirm)
            {
                _characterProgressionModule.BuyAbility();
                _characterProgressionModule.CommitStatChanges();
                _characterProgressionModule.RefreshStats();
                _characterProgressionModule.RefreshStatPanel();
            }
            else
            {
                _characterProgressionModule.ClearBoughtAbility();
            }
        }

        private void ToPreviousScreen()
        {
            SwitchToPreviousState();
        }

        private void OnGeoRosterSoldiersTabClicked()
        {
            Context.View.ToRosterState(GeoRosterFilterMode.Soldiers, false);
        }

        private void OnGeoRosterVehiclesTabClicked()
        {
            Context.View.ToRosterState(GeoRosterFilterMode.Vehicles, false);
        }

        private void OnGeoRosterAliensTabClicked()
        {
            Context.View.ToAlienContainmentState(true);
        }

        private void OnCloseProgressionClicked()
        {
            ToPreviousScreen();
        }

        void ShowTabModules()
        {
            // In deployment mode the section bar is hidden through its CanvasGroup: alpha 0, not
            // interactable and not blocking raycasts. The roster filter buttons are hidden as
            // well.
            var show = !Context.View.SetUiInDeploymentMode;
            _sectionBarModule.GetComponent<CanvasGroup>().interactable = show;
            _sectionBarModule.GetComponent<CanvasGroup>().alpha = show ? 1 : 0;
            _sectionBarModule.GetComponent<CanvasGroup>().blocksRaycasts =  show;
            _rosterTabsModule.ShowFilterButtons(show);
        }
    }
}
