/*
 * Drives the tactical screen while one soldier of the acting faction is selected: it picks that
 * soldier, fills the squad, weapon, ability, action-bar and spotted-target modules for them, and
 * turns cursor, click and hotkey input into moves, attacks, menus and pushes of other view states.
 * EnterState subscribes to module, camera and voxel events and ExitState removes the same
 * handlers, so the two must stay in step. UpdateState polls the cursor pick and keeps the hover
 * and selection ground markers and the move preview current. SelectCharacter and
 * SetSelectedEquipment rebuild three shared caches (valid shoot targets, the first-clicked spotted
 * target, and move positions mapped to bash targets) that the menu, click and hotkey handlers then
 * read instead of recomputing. The selected soldier lives on the shared view, so it outlasts this
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Entities;
using Base.Eventus;
using Base.Input;
using Base.UI;
using Base.UI.MessageBox;
using Base.UI.VideoPlayback;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    class UIStateCharacterSelected : TacticalViewState
    {
        /// <summary>
        /// Starts false so the first SelectCharacter moves the camera onto the soldier; callers set
        /// it back to false whenever a switch should chase again.
        /// </summary>
        private bool _isCharacterAlreadyChased;
        /// <summary>
        /// Set from the constructor and cleared in EnterState after the turn-start banner and
        /// "TurnStart" event have run once, so re-entering the state does not repeat them.
        /// </summary>
        private bool _showPlayerIntroText;

        /// <summary>
        /// Mirrors the planar camera's drag callback; while true UpdateState drops the hover
        /// selection and pauses path drawing.
        /// </summary>
        private bool _isCameraDragging;

        /// <summary>
        /// Set when a joystick Cancel closes the contextual menu; the next PutStandByOnCharacter
        /// press only clears it instead of putting the soldier on stand-by.
        /// </summary>
        private bool _supressStandByInput;

        /// <summary>
        /// Each module property reads through _tacticalModules on every access, so nothing here
        /// holds a module reference of its own.
        /// </summary>
        private UIModuleInputType _inputTypeModule => _tacticalModules.InputTypeModule;

        private UIModuleSquadManagement _squadManagementModule => _tacticalModules.SquadManagementModule;

        private UIModuleWeaponSelection _weaponSelectionModule => _tacticalModules.WeaponSelectionModule;

        private UIModuleAbilities _abilitiesModule => _tacticalModules.AbilitiesModule;

        private UIModuleObjectives _objectivesModule => _tacticalModules.ObjectivesModule;

        private UIModuleAbilityConfirmationButton _abilityConfirmationButtonModule => _tacticalModules.AbilityConfirmationButtonModule;

        private UIModuleSpottedEnemies _spottedEnemiesModule => _tacticalModules.SpottedEnemiesModule;

        private UIModuleOtherPlayerMessageModule _otherPlayerMessageModule => _tacticalModules.OtherPlayerMessageModule;

        private UIModuleActionBar _actionBarModule => _tacticalModules.ActionBarModule;

        private UIModuleTacticalContextualMenu _contextualMenuModule => _tacticalModules.ContextualMenu;

        private UIModuleEndTurnContainer _endTurnModule => _tacticalModules.EndTurnContainer;

        private UIModuleNavigation _navigationModule => _tacticalModules.NavigationModule;

        private UIModuleScreenEffects _screenEffectsModule => _tacticalModules.ScreenEffectsModule;

        /// <summary>
        /// Latest cursor pick from UpdateState; an ActionGridPos of NaN is the code's test for "no
        /// grid position under the cursor".
        /// </summary>
        private SelectionInfo _hoverSelection;

        /// <summary>
        /// Hover ring for a friendly or neutral actor, kept across updates and replaced only when
        /// that actor's hover cursor type differs.
        /// </summary>
        private GroundMarker _characterSelectionHover;

        /// <summary>
        /// Ring under the selected soldier; reset to null by SelectCharacter so UpdateState builds
        /// it again for the new soldier.
        /// </summary>
        private GroundMarker _selectedCharacterMarker;

        /// <summary>
        /// Hover ring for an enemy, rebuilt on every update while an enemy stays under the cursor.
        /// </summary>
        private GroundMarker _enemyCharacterHoverSelection;

        /// <summary>
        /// Static, so the console setting applies to every instance of this state; OnRightClickMove
        /// does nothing while it is false.
        /// </summary>
        [Base.Utils.GameConsole.ConsoleVariable(Alias = "right_click_move", Description = "if true - right click moves the character to the tile under the cursor")]
        public static bool RightClickMove = true;

        protected override bool ProcessBackToPreviousState => false;

        /// <summary>
        /// When set, OnSelect and MoveToGridPosition reject any actor or position its check fails;
        /// null leaves selection unrestricted.
        /// </summary>
        public ForcedSelectionTarget ForcedSelectionTarget { get; set; }

        /// <summary>
        /// Passing cameraChaseSelectedCharacter as false marks the soldier as already chased, so
        /// the first SelectCharacter leaves the camera where it is.
        /// </summary>
        public UIStateCharacterSelected(bool showPlayersIntroText = false, bool cameraChaseSelectedCharacter = true)
        {
            _showPlayerIntroText = showPlayersIntroText;
            if (!cameraChaseSelectedCharacter)
            {
                _isCharacterAlreadyChased = true;
            }
        }

        /// <summary>
        /// Runs for every voxel spawned while the state is active; only goo causes a rebuild,
        /// clearing all ground markers and redrawing move targets and action markers for the
        /// selected soldier.
        /// </summary>
        private void OnVoxelSpawned(TacticalVoxel voxel)
        {
            if (voxel.GetVoxelType() == TacticalVoxelType.Goo)
            {
                this.Context.View.Markers.ClearGroundMarkers();

                this.ActorMoveAbility?.SceneViewElement.DrawTargetMarkers(this.Context);
                this.UpdateActionMarkers();
            }
        }

        /// <summary>
        /// Makes the actor the selected soldier and rebuilds all per-soldier UI and caches;
        /// EnterState, squad switching, clicks and next/previous cycling all end here.
        /// </summary>
        internal void SelectCharacter(TacticalActor character, bool triggerVoiceEvent = false)
        {
            // Selecting a soldier takes them off stand-by first.
            character.TrySetStandBy(false);

            // Clear ground markers, only character selection markers should remain
            Context.View.Markers.ClearGroundMarkers();

            // The switch sound, and the voice event when triggerVoiceEvent is true, play only when
            // the selection moves from one soldier to a different one, not on a first selection or
            // a reselect.
            if (SelectedCharacter != null && SelectedCharacter != character)
            {
                _squadManagementModule.PlaySwitchSound();
                if (triggerVoiceEvent)
                {
                    var eventus = SharedData.GetSharedDataFromGame().SharedSoundEvents;

                    character.TacActorEventusComponent.RaiseEvent(eventus.ActorSelected, false);
                }
            }

            this.CloseContextualMenu(false);
            //Select character
            SelectedCharacter = character;

            // Drops the target caches from the previous soldier; _selectableTargets gets a new
            // empty list, so a first-clicked spotted target never carries over to another soldier.
            this._selectedValidTargets = null;
            this._selectableTargets = new List<TacticalActorBase>();
            this._hoverSelection = default(SelectionInfo);
            _squadManagementModule.SetSquad(Context.Map.GetTacActors<TacticalActor>(CurrentFaction).ToList(), character);
            Context.View.UpdateSquadMembersActionAndWillPoints();
            _weaponSelectionModule.SetWeapons(character.Equipments, Context.Input.InputType);
            _abilitiesModule.SetAbilities(character, Context.Input);

            // Chases only once per reset of _isCharacterAlreadyChased; the next and previous
            // handlers and squad switching reset the flag before calling here to ask for a chase.
            if (!_isCharacterAlreadyChased)
            {
                SelectedCharacter.TacticalActorView.DoCameraChase();
                _isCharacterAlreadyChased = true;
            }

            // Cleared so UpdateState creates the selection ring from the new soldier's view
            // definition.
            _selectedCharacterMarker = null;

            this.ShowReloadNotification();
            this.ActorMoveAbility?.SceneViewElement.DrawTargetMarkers(Context);
            if (this.ActorMoveAbility == null)
            {
                Debug.Log("WARNING: ActorMoveAbility is null in SelectCharacter for character" + character.name + "! Is this intentional?");
            }
            // The default attack is either a shoot or a bash ability, so at most one of the two
            // casts below is non-null; a null shoot ability makes the spotted list show every
            // enemy in line of sight, and a null bash ability just empties the move-and-bash
            // cache.
            TacticalAbility defaultAttackAbility = SelectedCharacter.GetDefaultAttackAbility(SelectedCharacter.Equipments.SelectedWeapon);
            this.UpdateValidShootTargets(defaultAttackAbility as ShootAbility);
            this.UpdateValidMoveAndBashTargets(defaultAttackAbility as BashAbility);
            this.UpdateCratesUiIcons(SelectedCharacter);
            this.UpdateHealingTargetIcons(SelectedCharacter);
            this._actionBarModule.SetActionBar(character);
            this.UpdateActionMarkers();
            this._squadManagementModule.UpdateSelectedActorAPValue(this.SelectedCharacter);
            this._screenEffectsModule.SetSelectedActor(this.SelectedCharacter);
        }

        private void ShowCharacterStatus(TacticalActor character)
        {
            SwitchToState(new UIStateCharacterStatus(character), StateStackAction.PushOnTop);
        }


        /// <summary>
        /// Wired to the spotted-targets container hover; the temporary chase ends only when the
        /// pointer leaves (pointerEnter false) and the current camera behaviour is a
        /// PlanarScrollCamera.
        /// </summary>
        private void EndTemporaryChase(bool pointerEnter)
        {
            if (!pointerEnter)
            {
                PlanarScrollCamera cameraOfType = (Context.CameraDirector.Manager.CurrentBehavior as PlanarScrollCamera);
                if (cameraOfType)
                {
                    cameraOfType.EndTemporaryChase(true);
                }
            }
        }
        
        /// <summary>
        /// Wired to enemy highlight in the spotted list; on pointer enter it pans temporarily from
        /// the selected soldier's position towards the highlighted actor, and pointer exit is
        /// ignored here.
        /// </summary>
        private void DoTemporaryChase(TacticalActorBase actorBase, bool pointerEntered)
        {
            if (!pointerEntered)
            {
                return;
            }
            {
                PlanarScrollCamera planarScrollCamera = (Context.CameraDirector.Manager.CurrentBehavior as PlanarScrollCamera);
                if (planarScrollCamera != null)
                {
                    CameraChaseParams target = new CameraChaseParams
                    {
                        ChaseVector = actorBase.Pos
                    };
                    CameraChaseParams source = new CameraChaseParams
                    {
                        ChaseVector = SelectedCharacter.Pos
                    };
                    planarScrollCamera.DoTemporaryChase(target, source);
                }
            }
        }

        /// <summary>
        /// Order matters: UI state names and input hints are set first, then a soldier is chosen
        /// (which fills the modules), then module events are hooked up; every handler added here
        /// has a matching removal in ExitState.
        /// </summary>
        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("CharacterSelected");
            Context.View.SetInputState("CharacterSelected");
            _inputTypeModule.SetInputType(Context.View, Context.Input.InputType);
            Context.View.SetOverwatchVisuals(false, false, true);
            TacticalUIOverlayController.SetGradientAnimation(0);

            // A state created with the intro flag shows whose turn it is, raises "TurnStart" with
            // the current faction's def, and uses the full end-turn animation; any other entry
            // hides the banner and uses the trimmed animation.
            if (_showPlayerIntroText)
            {
                _otherPlayerMessageModule.SetNextFactionTurn(Context.LevelController.CurrentFaction.TacticalFactionDef, true);

                Context.Eventus.RaiseEvent("TurnStart", new TacFactionEventContext(this, Context.LevelController.CurrentFaction.TacticalFactionDef));
                _showPlayerIntroText = false;
                _endTurnModule.SetDefaultEndTurnAnimation();
            }
            else
            {
                _otherPlayerMessageModule.HideModule();
                _endTurnModule.SetTrimmedEndTurnAnimation();
            }

            var planar = Context.CameraDirector.Manager.GetCameraOfType<PlanarScrollCamera>();
            if (planar != null)
            {
                planar.OnCameraDragging += CameraDragging;
                planar.OnCameraChangeLevel += OnCameraLevelChanged;
                // Called once directly so action marker visibility matches the camera's current
                // level before the first level-change callback.
                OnCameraLevelChanged();
            }

            _navigationModule.OnButtonPress += OnNavigationButtonPress;
            _navigationModule.SetVisibleButtons(UIModuleNavigation.CharacterSelectedButtons);
            _navigationModule.SwitchButtonInterfaces(Context.Input.InputType == InputType.Joystick);
            _endTurnModule.OnButtonPress += EndTurn;
            _weaponSelectionModule.SwitchInputHints(Context.Input.InputType);
            this._spottedEnemiesModule.ResetTargetButtons();

            // The current selection is kept only if it exists, is alive, is not on stand-by and
            // can act; otherwise the fallbacks below run in order.
            if (SelectedCharacter == null || SelectedCharacter.IsDead || SelectedCharacter.IsOnStandBy || !SelectedCharacter.CanAct())
            {
                // Select mount instead of character who is inside.
                TacticalActor tacticalActor = SelectedCharacter?.Mount?.Actor as TacticalActor;
                // A soldier inside a mount yields the mount, but only if it can act and belongs to
                // the viewer faction; otherwise the first selectable actor is taken.
                if (tacticalActor == null || !tacticalActor.CanAct() || !tacticalActor.IsFromViewerFaction)
                {
                    tacticalActor = Context.View.GetSelectableActors().FirstOrDefault<TacticalActor>();
                }
                // With no selectable actor left, the view is asked to wake and select one; if that
                // fails the old selection, or the viewer faction's first actor, is kept so the UI
                // still has someone to show.
                if (tacticalActor == null) 
                {
                    if (Context.View.ForceAwakeAndSelectSomeActor())
                    {
                        tacticalActor = Context.View.SelectedActor;
                    }
                    else
                    {
                        tacticalActor = (SelectedCharacter ? SelectedCharacter : Context.View.ViewerFaction.TacticalActors.FirstOrDefault());
                    }
                }
                if (tacticalActor != null)
                {
                    SelectCharacter(tacticalActor);
                }
            }
            else
            {
                SelectCharacter(SelectedCharacter);
            }

            _squadManagementModule.OnSquadMemberSwitched += OnSquadMemberSwitched;
            _squadManagementModule.OnSelectConsequentCharacterEvent += SelectConsequentCharacter;
            _squadManagementModule.OnPortraitIconClick += OnPortraitIconClick;
            _squadManagementModule.OnSwitchCharacterHotkeyClick += OnSwitchCharacterHotkeyClickHandler;

            _weaponSelectionModule.OnEquipmentSwitched += OnEquipmentSwitched;
            _weaponSelectionModule.OnEquipmentSelected += OnEquipmentSelected;

            _abilitiesModule.gameObject.SetActive(true);
            _abilitiesModule.OnAbilitySelected += OnAbilitySelected;
            _abilitiesModule.OnAbilityHover += OnAbilityHoverHandler;
            _abilitiesModule.ShowGamepadHints(Context.Input.InputType == InputType.Joystick, true);
            
            _spottedEnemiesModule.ShowGamepadEnemyCycleButtons(false);
            _spottedEnemiesModule.OnSpottedTargetSelected += SpottedTargetSelected;
            _spottedEnemiesModule.OnEnemyHighlighted += DoTemporaryChase;
            _spottedEnemiesModule.OnSpottedTargetsContainerHovered += EndTemporaryChase;

            _actionBarModule.ResetPrediction();
            _squadManagementModule.UpdateSelectedActorAPValue(SelectedCharacter);
            _abilityConfirmationButtonModule.HideModule();
            _objectivesModule.Init(Context);

            _contextualMenuModule.ItemSelected += OnContextualItemSelected;
            CloseContextualMenu(false);

            SnapCursorToActor(SelectedCharacter);

            Context.LevelController.VoxelMatrix.VoxelSpawnedEvent += OnVoxelSpawned;

            _abilitiesModule.InventoryLeashTransform = _weaponSelectionModule.EquipmentScrollerLeashTransform;
            // Goes through the selected soldier's map to reach every item container and turns on
            // label input for this state; ExitState and EndTurn turn it off again.
            foreach (var itemContainer in SelectedCharacter.Map.GetActors<ItemContainer>())
            {
                itemContainer.UIItemContainerLabel.ShowItemLabelsInput = true;
            }
        }

        /// <summary>
        /// Only stores the flag; UpdateState reads it on its next pass.
        /// </summary>
        private void CameraDragging(bool dragging)
        {
            if (_isCameraDragging != dragging)
            {
                _isCameraDragging = dragging;
            }
        }

        private void OnCameraLevelChanged()
        {
            // The camera's final target height plus TacticalView.FloorHeight is the height passed
            // for action-marker visibility, so it follows the level the camera is viewing.
            var height = (Context.View.CameraDirector.Manager.FinalTarget.y + TacticalView.FloorHeight);
            Context.View.Markers.UpdateGroundMarkersVisibility(GroundMarkerGroup.Action, height);
        }

        #region SelectTargetButtonActions

        /// <summary>
        /// Handles clicks on the spotted-targets bar as a two-click scheme: the first click on a
        /// target remembers it and pans there, and a second click on the same target acts on it
        /// (open a crate, heal, or shoot).
        /// </summary>
        private void SpottedTargetSelected(TacticalActorBase target, Button selectedButton)
        {
            this._spottedEnemiesModule.ResetButtonSelection();

            // Something else was selected, we expect a double click
            if (this._selectableTargets.Contains(target))
            {
                var crateComponent = target.GetComponent<CrateComponent>();
                if (crateComponent != null)
                {
                    // For a crate, the open-crate target whose container is this actor's
                    // ItemContainer opens the inventory state over a cleared stack; if the ability
                    // has no targets at all the remembered click is dropped.
                    var abilityOC = SelectedCharacter.GetAbility<OpenCrateAbility>();
                    if (abilityOC != null)
                    {
                        var targetList = abilityOC.GetTargets();

                        if (targetList.Count() > 0)
                        {

                            var oct = targetList.FirstOrDefault<TacticalAbilityTarget>((TacticalAbilityTarget c) => c.ItemContainer == target.GetComponent<ItemContainer>());
                            if (oct != null)
                            {
                                var abilityInv = SelectedCharacter.GetAbility<InventoryAbility>();
                                ActivateAbility(abilityInv, oct, StateStackAction.ClearStackAndPush);
                                return;
                            }
                        }
                        else
                        {
                            this._selectableTargets.Clear();
                        }
                        return;
                    }
                }

                // Every heal-trait ability that can target this actor is checked and the last
                // match in enumeration order is kept; it is used only if it still has valid
                // targets and comes from the equipment currently in hand.
                var healAbilities = SelectedCharacter.GetAbilities<TacticalAbility>().Where(a => a.TraitsToApply.Contains("heal"));
                TacticalAbility firstAbility = null;

                foreach (var ability in healAbilities)
                {
                    if (ability.GetTargets().FirstOrDefault(t => t.Actor == target) != null)
                    {
                        firstAbility = ability;
                    }

                }
           
                if (firstAbility != null && firstAbility.HasValidTargets && firstAbility.Source == SelectedCharacter.Equipments.SelectedEquipment)
                {
                    //this has to be a healing target
                    this._spottedEnemiesModule.SetSelectedTarget(target);

                    UIStateAbilitySelected state = new UIStateAbilitySelected(firstAbility);
                    this.SwitchToState(state, StateStackAction.PushOnTop);
                    return;

                }

                // Otherwise it is treated as a shot: the remembered click is cleared first, so the
                // refresh below highlights no target, then the shot goes ahead only if the actor
                // is still a valid shoot target.
                ShootAbility defaultShootAbility = SelectedCharacter.GetDefaultShootAbility(SelectedCharacter.Equipments.SelectedEquipment);
                this._selectableTargets.Clear();
                if (defaultShootAbility != null && _selectedValidTargets != null)
                {
                    this.UpdateValidShootTargets(defaultShootAbility);
                    if (this._selectedValidTargets.Find((TacticalAbilityTarget e) => e.Actor == target) == null)
                    {
                        // The actor is no longer shootable, so only the crate and healing icons
                        // are refreshed and nothing is activated.
                        this.UpdateCratesUiIcons(SelectedCharacter);
                        this.UpdateHealingTargetIcons(SelectedCharacter);
                        return;
                    }
                    this.ActivateAttackAbilityState(false, target);
                    this._isCharacterAlreadyChased = false;
                }
                return;
            }

            // We've got our first target
            this._selectableTargets.Clear();
            if (this._selectedValidTargets != null && this._selectedValidTargets.Any((TacticalAbilityTarget t) => t.Actor == target))
            {
                this._selectableTargets.Add(target);
            }
            Context.CameraDirector.Hint(CameraHint.ChaseTarget, new CameraChaseParams
            {
                ChaseVector = target.Pos
            });
            selectedButton.transform.Find("Selected_Icon").gameObject.SetActive(true);
        }

        #endregion

        /// <summary>
        /// A dead squad member is only looked at by the camera and never selected; a living one is
        /// selected with a camera chase and a voice event.
        /// </summary>
        private void OnSquadMemberSwitched(TacticalActor actor)
        {
            if (actor.IsDead)
            {
                actor.TacticalActorView.DoCameraChase();

                return;
            }

            _isCharacterAlreadyChased = false;
            SelectCharacter(actor, true);
        }

        /// <summary>
        /// The squad module's switch hotkey always moves forward, like the NextCharacter input.
        /// </summary>
        private void OnSwitchCharacterHotkeyClickHandler()
        {

            SelectNextCharacter();
        }

        private void OnPortraitIconClick(TacticalActor actor)
        {
            ShowCharacterStatus(actor);
        }

        /// <summary>
        /// Undoes EnterState: hides item labels, clears markers and overwatch visuals, and removes
        /// every handler EnterState added so a later entry does not register them twice.
        /// </summary>
        protected override void ExitState()
        {
            if (SelectedCharacter != null)
            {
                foreach (var itemContainer in SelectedCharacter.Map.GetActors<ItemContainer>())
                {
                    itemContainer.UIItemContainerLabel.ShowItemLabelsInput = false;
                }
            }

            _screenEffectsModule.SetSelectedActor(null);
            Context.View.Markers.ClearGroundMarkers();
            Context.View.SetOverwatchVisuals(false, false, true);

            // The truth test on these module references is Unity's object check, so hiding and
            // unsubscribing are skipped for modules that are already destroyed.
            if (_abilityConfirmationButtonModule)
            {
                _abilityConfirmationButtonModule.HideModule();
            }

            var planar = Context.CameraDirector.Manager.GetCameraOfType<PlanarScrollCamera>();
            if (planar != null)
            {
                planar.OnCameraDragging -= CameraDragging;
                planar.OnCameraChangeLevel -= OnCameraLevelChanged;
            }

            _squadManagementModule.OnSquadMemberSwitched -= OnSquadMemberSwitched;
            _squadManagementModule.OnSelectConsequentCharacterEvent -= SelectConsequentCharacter;
            _squadManagementModule.OnPortraitIconClick -= OnPortraitIconClick;
            _squadManagementModule.OnSwitchCharacterHotkeyClick -= OnSwitchCharacterHotkeyClickHandler;

            _weaponSelectionModule.OnEquipmentSelected -= OnEquipmentSelected;
            _weaponSelectionModule.OnEquipmentSwitched -= OnEquipmentSwitched;

            _navigationModule.OnButtonPress -= OnNavigationButtonPress;
            _endTurnModule.OnButtonPress -= EndTurn;
            // Restores the full end-turn animation, which EnterState may have switched to the
            // trimmed one.
            _endTurnModule.SetDefaultEndTurnAnimation();

            _abilitiesModule.OnAbilitySelected -= OnAbilitySelected;
            _abilitiesModule.OnAbilityHover -= OnAbilityHoverHandler;

            _spottedEnemiesModule.OnSpottedTargetSelected -= SpottedTargetSelected;
            _spottedEnemiesModule.OnEnemyHighlighted -= DoTemporaryChase;
            _spottedEnemiesModule.OnSpottedTargetsContainerHovered -= EndTemporaryChase;

            Context.LevelController.VoxelMatrix.VoxelSpawnedEvent -= OnVoxelSpawned;

            if (_contextualMenuModule)
            {
                CloseContextualMenu(false);
                _contextualMenuModule.ItemSelected -= OnContextualItemSelected;
            }

            _actionBarModule.ResetPrediction();
        }

        #region ActornWheelButtons

        /// <summary>
        /// Dispatches a contextual menu pick by ability kind, in this order: null opens the status
        /// screen, the move ability moves, bash moves-then-hits, shoot opens targeting, inventory
        /// and reload run at once, and anything else goes through OnAbilitySelected; picks are
        /// ignored while the menu is hidden.
        /// </summary>
        private void OnContextualItemSelected(TacticalAbility ability)
        {

            if (!this._contextualMenuModule.IsContextualMenuVisible)
            {
                return;
            }
            if (ability == null)
            {
                this.ShowCharacterStatus(this._contextualMenuModule.SelectionInfo.Actor as TacticalActor);
                return;
            }
            if (ability == this.ActorMoveAbility)
            {
                this.MoveToGridPosition(this._contextualMenuModule.SelectionInfo.ActionGridPos);
                return;
            }
            if (ability is BashAbility)
            {
                // Takes the first cached move position whose bash targets include the menu's
                // actor, then the matching target at that position, and hands both to
                // MoveAndActivateAbility.
                KeyValuePair<MoveAbilityTargetData, List<TacticalAbilityTarget>> kvpTarget = _selectedValidMoveAndBashTargets.First(mb => mb.Value.Any(t => t.Actor == _contextualMenuModule.SelectionInfo.Actor));

                if (Global.IsDefaultValue(kvpTarget))
                {
                    Debug.LogError("Tried to move and use bash ability without a cached valid path. Was the menu or cache incorrect?");
                    return;
                }

                TacticalAbilityTarget abilityTarget = kvpTarget.Value.First(t => t.Actor == _contextualMenuModule.SelectionInfo.Actor);

                MoveAndActivateAbility(kvpTarget.Key, ability, abilityTarget);
                return;
            }

            if (ability is ShootAbility)
            {
                // A shoot ability that targets positions rather than actors goes to targeting
                // without a preset actor.
                if (((ShootAbility)ability).CheckTargets(TargetResult.Position))
                {
                    this.ActivateAttackAbilityState(false);
                    return;
                }
                // First-person aim is used only when the menu asked for it and input is keyboard
                // and mouse; a gamepad always gets the normal targeting view.
                bool hasFpsTarget = _contextualMenuModule.EnterFPSMode && Context.Input.InputType == InputType.KeyboardMouse;
                this.ActivateAttackAbilityState(hasFpsTarget, _contextualMenuModule.SelectionInfo.Actor);
                return;
            }
            if (ability is InventoryAbility)
            {
                ActivateAbility(ability, null, StateStackAction.ClearStackAndPush);
                return;
            }

            if (ability is ReloadAbility reloadAble)
            {
                if (reloadAble.IsEnabled())
                {
                    // Reload runs at once on its first target when enabled; a disabled reload just
                    // closes the pick without further action.
                    ActivateAbility(reloadAble, reloadAble.GetTargets().First(), StateStackAction.ClearStackAndPush);
                }

                return;
            }

            this.OnAbilitySelected(ability);
        }

        /// <summary>
        /// Routes an ability chosen in the abilities bar to its targeting state; each branch pushes
        /// a new state on top, except inventory, which hands over to the inventory view.
        /// </summary>
        private void OnAbilitySelected(TacticalAbility ability)
        {
            // Checked with the no-valid-targets state ignored, so an ability that is disabled for
            // any other reason still opens the generic ability state rather than a shoot or
            // overwatch state.
            if (!ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                UIStateAbilitySelected state = new UIStateAbilitySelected(ability);
                this.SwitchToState(state, StateStackAction.PushOnTop);
                return;
            }
            var sha = ability as ShootAbility;
            if (sha != null)
            {
                // With no shoot targets at all, an ability that allows the first-person camera
                // opens shooting with an empty target list; otherwise the camera returns to the
                // soldier and the generic ability state opens.
                var target = sha.GetTargets().FirstOrDefault();
                if (target == null)
                {
                    if (sha.ShootAbilityDef.CanUseFirstPersonCam)
                    {
                        var state = new UIStateShoot(ability, this.SelectedCharacter, new List<TacticalAbilityTarget>());
                        this.SwitchToState(state, StateStackAction.PushOnTop);
                        return;
                    }

                    SelectedCharacter.TacticalActorViewBase.DoCameraChase();
                    this.SwitchToState(new UIStateAbilitySelected(ability), StateStackAction.PushOnTop);
                }
                else
                {
                    // With targets, the state is preset on the ability's first target only if that
                    // actor is also in the cached valid targets; otherwise shooting opens on the
                    // cached list without a preset target.
                    var ft = _selectedValidTargets?.FirstOrDefault(e => e.Actor == target.Actor);
                    if (ft != null)
                    {
                        var state = new UIStateShoot(ability, this.SelectedCharacter, ft.Actor, _selectedValidTargets, false);
                        this.SwitchToState(state, StateStackAction.PushOnTop);
                    }
                    else
                    {
                        var state = new UIStateShoot(ability, this.SelectedCharacter, _selectedValidTargets);
                        this.SwitchToState(state, StateStackAction.PushOnTop);
                    }
                }
                
                return;
            }
            if (ability is OverwatchAbility)
            {
                var state = new UIStateOverwatchAbilitySelected((OverwatchAbility)ability);
                this.SwitchToState(state, StateStackAction.PushOnTop);
                return;
            }
            if (ability is InventoryAbility)
            {
                Context.View.ToInventoryViewState();
                return;
            }

            this.SwitchToState(new UIStateAbilitySelected(ability), StateStackAction.PushOnTop);
        }

        /// <summary>
        /// Cycle-weapons handler; does nothing for a soldier with the "terminal" trait or when the
        /// selected equipment is not in the equipment list (IndexOf gives -1).
        /// </summary>
        private void OnEquipmentSwitched()
        {
            if (SelectedCharacter.HasAbilityTrait("terminal"))
            {
                return;
            }
            
            int equipmentIndex = SelectedCharacter.Equipments.Equipments.IndexOf(SelectedCharacter.Equipments.SelectedEquipment);
            if (equipmentIndex < 0)
            {
                return;
            }
            // IncRotate with the equipment count gives the next index to select, and the click
            // sound plays after the switch.
            equipmentIndex = equipmentIndex.IncRotate(SelectedCharacter.Equipments.Equipments.Count);
            SetSelectedEquipment(SelectedCharacter.Equipments.Equipments[equipmentIndex]);
            _weaponSelectionModule.PlayPointerClickSound();
        }

        /// <summary>
        /// Direct pick from the weapon bar; the same "terminal" block applies, and
        /// incrementWeaponWheel is not used.
        /// </summary>
        private void OnEquipmentSelected(Equipment equipment, bool incrementWeaponWheel)
        {
            if (SelectedCharacter.HasAbilityTrait("terminal"))
            {
                return;
            }
            SetSelectedEquipment(equipment);
        }

        /// <summary>
        /// Shows the hovered ability's action markers, confirmation button and action-point
        /// preview; _isAbilityHovered stops UpdateState from resetting that preview while the
        /// pointer is over GUI.
        /// </summary>
        private void OnAbilityHoverHandler(TacticalAbility ability, bool isHovered)
        {
            TacUtil.UpdateHoveredAbilityActionMarkers(SelectedCharacter, Context, isHovered ? ability : null);
            _isAbilityHovered = isHovered;
            
            if (isHovered)
            {
                _abilityConfirmationButtonModule.SetAbility(
                    ability,
                    true,
                    !ability.TacticalAbilityDef.ViewElementDef.HideConfirmationButton);
                // Overwatch shows its prediction cost instead of the plain cost; the AP-left
                // figure comes from the action bar's own prediction.
                if (ability is OverwatchAbility)
                {
                    OverwatchAbility overwatchAbility = (OverwatchAbility) ability;
                    _abilityConfirmationButtonModule.SetDescriptionApAndWpValues(ability, overwatchAbility.PredictionActionPointCost);
                    _squadManagementModule.UpdateApLeftValue(_actionBarModule.GetApLeft(false));
                }
                else
                {
                    _abilityConfirmationButtonModule.SetDescriptionApAndWpValues(ability);
                    // Turn-ending abilities preview differently: ending the turn or entering a
                    // vehicle shows zero AP left, any other turn-ending ability uses
                    // GetApLeft(true); non-ending abilities update the value only when they cost
                    // action points above zero.
                    if (ability.TacticalAbilityDef.EndsTurn)
                    {
                        if (ability is EndTurnAbility || ability is EnterVehicleAbility)
                        {
                            _squadManagementModule.UpdateApLeftValue(0);
                        }
                        else
                        {
                            _squadManagementModule.UpdateApLeftValue(_actionBarModule.GetApLeft(true));
                        }

                    }
                    else if (ability.UsesActionPoints && ability.FractActionPointCost > 0)
                    {
                        _squadManagementModule.UpdateApLeftValue(_actionBarModule.GetApLeft(false));
                    }
                }

            }
            else
            {
                // Leaving the hover hides the confirmation button and resets the AP-left display
                // to zero.
                _abilityConfirmationButtonModule.HideModule();
                _squadManagementModule.UpdateApLeftValue(0);
            }
        }

        /// <summary>
        /// Shared by both weapon handlers: equips the item and rebuilds the same modules, markers
        /// and caches SelectCharacter builds, but keeps the soldier and the camera where they are.
        /// </summary>
        private void SetSelectedEquipment(Equipment equipment)
        {
            this.CloseContextualMenu(false);
            SelectedCharacter.Equipments.SetSelectedEquipment(equipment);
            _weaponSelectionModule.SetWeapons(SelectedCharacter.Equipments, Context.Input.InputType);
            _abilitiesModule.SetAbilities(SelectedCharacter, Context.Input);
            this._actionBarModule.SetActionBar(SelectedCharacter);
            if (this.HasValidMoves)
            {
                this.ActorMoveAbility.SceneViewElement.DrawTargetMarkers(Context);
            }

            TacticalAbility defaultShootAbility = SelectedCharacter.GetDefaultAttackAbility(SelectedCharacter.Equipments.SelectedWeapon);
            this.UpdateValidShootTargets(defaultShootAbility as ShootAbility);
            this.UpdateValidMoveAndBashTargets(defaultShootAbility as BashAbility);
            this.UpdateCratesUiIcons(SelectedCharacter);
            this.UpdateHealingTargetIcons(SelectedCharacter);
            this.UpdateActionMarkers();
            // A remembered spotted target survives a weapon change only if it is still a valid
            // target for the new weapon; for example with remembered [A] and new valid targets
            // [B], A is removed, and a weapon with no per-actor targets clears the list.
            if (this._selectedValidTargets != null)
            {
                this._selectableTargets.RemoveAll((TacticalActorBase s) => this._selectedValidTargets.All((TacticalAbilityTarget t) => t.Actor != s));
            }
            else
            {
                this._selectableTargets.Clear();
            }

            // A live hover position is redrawn so the move preview reflects the new equipment.
            if (!_hoverSelection.ActionGridPos.IsNaN())
            {
                UpdateHoverSelection();
            }
            this.ShowReloadNotification();
        }

        /// <summary>
        /// The reload hint appears only when the default shot for the equipment in hand reports
        /// NoMoreCharges; no default shot means no hint.
        /// </summary>
        private void ShowReloadNotification()
        {
            ShootAbility defaultShootAbility = SelectedCharacter.GetDefaultShootAbility(SelectedCharacter.Equipments.SelectedEquipment);
            if (defaultShootAbility != null && defaultShootAbility.GetDisabledState(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter) == AbilityDisabledState.NoMoreCharges)
            {
                SelectedCharacter.TacticalActorView.ShowNotification("ReloadWeapon");
            }
        }

        #endregion

        #region Controls

        /// <summary>
        /// Primary click on the world: a living actor under the cursor is either selected or gets a
        /// contextual menu, a grid position gets the move menu, and a second click on the same
        /// position confirms the move.
        /// </summary>
        protected override void OnSelect()
        {
            if (CursorOverGui)
            {
                return;
            }

            // Only living TacticalActors take the actor path; a click on anything else falls
            // through to the grid-position path.
            if (_hoverSelection.Actor is TacticalActor target && target.IsAlive)
            {
                if (this.ForcedSelectionTarget != null && !this.ForcedSelectionTarget.CheckSelectionTarget(target))
                {
                    return;
                }

                // Another soldier of the acting faction is selected; the soldier already selected,
                // or any revealed actor of another faction, gets the contextual menu instead.
                if (_hoverSelection.Actor.TacticalFaction == CurrentFaction && _hoverSelection.Actor != SelectedCharacter)
                {
                    SelectCharacter(target, true);
                }
                else if (_hoverSelection.Actor.IsRevealedToViewer)
                {
                    ShowContextualMenuForActor(target);
                }
            }
            else if (!_hoverSelection.ActionGridPos.IsNaN())
            {
                if (this.ForcedSelectionTarget != null && !this.ForcedSelectionTarget.CheckSelectionTarget(_hoverSelection.ActionGridPos))
                {
                    return;
                }
                // Positions are matched to valid moves within 0.1 units; a click on an unreachable
                // position closes any open menu and clears the action bar prediction.
                var moveTarget = ValidMoves?.Find(move => move.Position.Equals(_hoverSelection.ActionGridPos, 0.1f));
                if (moveTarget == null)
                {
                    CloseContextualMenu(false);
                    _actionBarModule.ResetPrediction();
                    return;
                }
                if (_contextualMenuModule.IsContextualMenuVisible)
                {
                    // Clicking the position the open menu belongs to (within 1e-05) confirms the
                    // move; with a gamepad any select while the move menu is open confirms it,
                    // since the cursor may have drifted.
                    if (_hoverSelection.ActionGridPos.Equals(_contextualMenuModule.SelectionInfo.ActionGridPos, 1e-05f) || (Context.Input.InputType == InputType.Joystick && _contextualMenuModule.IsMoveMenuType))
                    {
                        this.OnContextualItemSelected(this.ActorMoveAbility);
                        return;
                    }
                    // A click on a different reachable position closes the old menu and refreshes
                    // the hover preview before the new menu opens.
                    this.CloseContextualMenu(false);
                    this.UpdateHoverSelection();
                }
                this.ShowContextualMenuForMove(moveTarget);
            }
        }

        /// <summary>
        /// The move menu holds only the move ability and passes the path length as the shown
        /// distance; the action bar previews the same path.
        /// </summary>
        private void ShowContextualMenuForMove(MoveAbilityTargetData moveTarget)
        {
            Context.CameraDirector.Hint(CameraHint.ContextualMenu, true);

            this._contextualMenuModule.SetMenuItems(_hoverSelection, new List<TacticalAbility> { this.ActorMoveAbility }, true, false, moveTarget.PathLength);
            _actionBarModule.SetPredictions(moveTarget.PathLength, moveTarget);
        }

        /// <summary>
        /// Builds the actor menu: the selected soldier gets only the inventory entry, an enemy gets
        /// the attack or reload entry, and any other actor gets an empty list; actionAvailable
        /// decides whether the entry can be used and distance shows only for bash.
        /// </summary>
        private void ShowContextualMenuForActor(TacticalActor targetActor)
        {
            //the target is within LOS
            Context.CameraDirector.Hint(CameraHint.ContextualMenu, true);
            List<TacticalAbility> abilityList = new List<TacticalAbility>();
            bool actionAvailable = false;
            float distance = 0.0f;
            if (targetActor == this.SelectedCharacter)
            {
                var inventoryAbility = SelectedCharacter.GetAbility<InventoryAbility>();
                if (inventoryAbility != null)
                {
                    abilityList.Add(inventoryAbility);
                }
            }
            else if (targetActor.RelationTo(this.SelectedCharacter).HasFlag(FactionRelation.Enemy))
            {
                // The attack entry is offered only when the weapon in hand still has charges;
                // otherwise reload replaces it, or the attack is shown unusable if the weapon has
                // no reload ability.
                TacticalAbility ability = this.SelectedCharacter.GetDefaultAttackAbilityForSelectedWeapon();
                if (ability != null)
                {
                    if (this.SelectedCharacter.Equipments.SelectedWeapon.HasCharges)
                    {
                        abilityList.Add(ability);
                        if (ability is BashAbility)
                        {
                            if (this._selectedValidMoveAndBashTargets.Any())
                            {


                                // A bash is usable if any cached position, including the current
                                // one, can reach this enemy; the distance shown is that position's
                                // path length.
                                var cachedMoveABilityDataTargetsForActor =
                                    this._selectedValidMoveAndBashTargets
                                        .FirstOrDefault(move =>
                                            move.Value.Any(t => t.Actor == targetActor));

                                if (!Global.IsDefaultValue(cachedMoveABilityDataTargetsForActor))
                                {
                                    actionAvailable = true;
                                    distance = cachedMoveABilityDataTargetsForActor.Key.PathLength;
                                }
                            }
                            
                        }else if (ability is ShootAbility && ((ShootAbility)ability).CheckTargets(TargetResult.Position))
                        {
                            actionAvailable = ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter);
                        }
                        else
                        {
                            // A normal shot is usable only when this enemy is in the cached valid
                            // targets and the ability is enabled apart from the no-valid-targets
                            // state.
                            actionAvailable = _selectedValidTargets != null && _selectedValidTargets.Any((TacticalAbilityTarget vt) => vt.Actor == targetActor) && ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter);
                        }
                    }
                    else
                    {
                        var reloadAbility = SelectedCharacter.GetAbility<ReloadAbility>(SelectedCharacter.Equipments.SelectedEquipment);
                        if (reloadAbility != null)
                        {
                            abilityList.Add(reloadAbility);
                            actionAvailable = reloadAbility.IsEnabled();
                        }
                        else
                        {
                            abilityList.Add(ability);
                            actionAvailable = false;
                        }
                    }
                }
            }
            this._contextualMenuModule.SetMenuItems(_hoverSelection, abilityList, actionAvailable, true, distance);
        }

        /// <summary>
        /// With the menu open, right click only closes it and refreshes the hover; otherwise it
        /// moves straight to the hovered position without a menu, provided RightClickMove is on and
        /// the cursor is not over GUI.
        /// </summary>
        protected void OnRightClickMove()
        {
            if (this._contextualMenuModule.IsContextualMenuVisible)
            {
                this.CloseContextualMenu(true);
                return;
            }
            if (!RightClickMove || CursorOverGui || _hoverSelection.ActionGridPos.IsNaN())
            {
                return;
            }
            MoveToGridPosition(_hoverSelection.ActionGridPos);
        }

        /// <summary>
        /// The contextual-menu camera hint is cleared every time, even when no menu is shown;
        /// forceUpdateState resets the hover so the next UpdateState treats the cursor position as
        /// new and redraws the preview at once.
        /// </summary>
        private void CloseContextualMenu(bool forceUpdateState)
        {
            Context.CameraDirector.Hint(CameraHint.ContextualMenu, false);

            if (!this._contextualMenuModule.IsContextualMenuVisible)
            {
                return;
            }
            this._contextualMenuModule.HideContextualMenu();
            if (forceUpdateState)
            {
                this._hoverSelection = default(SelectionInfo);
                UpdateState();
            }
        }

        /// <summary>
        /// Moves to a position only if the forced-selection check passes and it matches a valid
        /// move within 0.1 units; ValidMoves is null when there is no enabled move ability, so the
        /// later ActorMoveAbility call is reached only with one present.
        /// </summary>
        private void MoveToGridPosition(Vector3 actionGridPos)
        {
            if (this.ForcedSelectionTarget != null && !this.ForcedSelectionTarget.CheckSelectionTarget(actionGridPos))
            {
                return;
            }
            var moveTarget = ValidMoves?.Find(move => move.Position.Equals(actionGridPos, 0.1f));

            if (moveTarget == null)
            {
                return;
            }

            if (ActorMoveAbility.IsEnabled())
            {
                this.ActivateAbility(this.ActorMoveAbility, moveTarget.ToTarget(), StateStackAction.ClearStackAndPush);
            }
        }

        /// <summary>
        /// Bashes from where the soldier stands when the cached position is the zero-length entry
        /// at the soldier's own position; otherwise moves there with the bash attached as the
        /// move's follow-up ability and target.
        /// </summary>
        private void MoveAndActivateAbility(MoveAbilityTargetData moveData, TacticalAbility ability, TacticalAbilityTarget abilityTarget)
        {
            if (moveData.PathLength.IsZero() && moveData.Position.Equals(SelectedCharacter.Pos, 1e-05f))
            {
                ActivateAbility(ability, abilityTarget, StateStackAction.ClearStackAndPush);
                return;
            }

            if (this.ActorMoveAbility == null || !this.ActorMoveAbility.IsEnabled())
            {
                return;
            }

            // The cached position must still be a valid move within 0.1 units, since the cache is
            // only rebuilt on selection or weapon changes.
            var validMove = ValidMoves?.FirstOrDefault(move => move.Position.Equals(moveData.Position, 0.1f));

            if (validMove == null)
            {
                return;
            }

            var moveToUseAbilityTarget = moveData.ToTarget();
            moveToUseAbilityTarget.FollowupAbility = ability;
            moveToUseAbilityTarget.FollowupAbilityTarget = abilityTarget;

            ActivateAbility(this.ActorMoveAbility, moveToUseAbilityTarget, StateStackAction.ClearStackAndPush);
        }

        /// <summary>
        /// Per-update cursor handling: drops hover state over GUI or while dragging, refreshes the
        /// move preview when the hovered grid position changes, keeps the selection ring under the
        /// soldier, and draws a hover ring for any other revealed living actor.
        /// </summary>
        protected override void UpdateState()
        {
            if (CursorOverGui)
            {
                // An open move menu keeps its preview while the pointer is over GUI, so the menu
                // can be used without losing the path shown.
                if (IsMoveTypeContextualMenuVisible)
                {
                    return;
                }

                this.Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.HoverSelection);

                // A hovered ability has set its own AP preview, so the prediction is reset only
                // when no ability is hovered.
                if (!_isAbilityHovered)
                {
                    _actionBarModule.ResetPrediction();
                }
                this._hoverSelection = default(SelectionInfo);
                return;
            }

            // No picking while the map is updating.
            if (Context.Map.IsMapUpdateInProgress)
            {
                return;
            }

            SelectionInfo oldHoverSelection = _hoverSelection;
            _hoverSelection = Context.View.SelectAtCursor();

            // While dragging, path drawing is paused and the menu, hover and prediction are
            // cleared, so nothing follows the cursor until the drag ends and the position changes
            // again.
            if (_isCameraDragging)
            {
                if (this.ActorMoveAbility != null && this.ActorMoveAbility.SceneViewElement.IsDrawing)
                {
                    this.ActorMoveAbility.SceneViewElement.PauseDrawing(Context);
                }
                CloseContextualMenu(false);
                _hoverSelection = default(SelectionInfo);
                _actionBarModule.ResetPrediction();
                return;
            }
            else if (!_isCameraDragging && _hoverSelection.ActionGridPos != oldHoverSelection.ActionGridPos && !_hoverSelection.ActionGridPos.IsNaN())
            {
                if (this.ActorMoveAbility != null && !this.ActorMoveAbility.SceneViewElement.IsDrawing)
                {
                    this.ActorMoveAbility.SceneViewElement.StartDrawing(Context);
                }
                UpdateHoverSelection();
            }
            _actionBarModule.UpdateScreenPosition(_hoverSelection);
            // The ring is built on one update and added to the marker group on the next, when it
            // has no visual object yet; a soldier whose view def has no friendly cursor only logs
            // an error.
            if (_selectedCharacterMarker == null)
            {
                if (SelectedCharacter.TacticalActorView.TacticalActorViewBaseDef.FriendlySelectionUICursor != GroundMarkerType.None)
                {
                    _selectedCharacterMarker = new GroundMarker(
                        SelectedCharacter.TacticalActorView.TacticalActorViewBaseDef.FriendlySelectionUICursor,
                        SelectedCharacter.Pos + Vector3.up * Context.View.GroundMarkerVerticalOffset);
                    _selectedCharacterMarker.Areas = this.SelectedCharacter.TacticalNav.NavAreas;
                }
                else
                {
                    UnityEngine.Debug.LogError($"{SelectedCharacter} has an invalid friendly selection UI cursor.");
                }

            }
            else
            {
                if (_selectedCharacterMarker.VisualObject == null)
                {
                    Context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, _selectedCharacterMarker);
                }
                Vector3 position = SelectedCharacter.Pos + Vector3.up * Context.View.GroundMarkerVerticalOffset;
                Transform markerTransform = _selectedCharacterMarker.VisualObject.transform;
                // The ring is moved, and tilted to the terrain under the soldier, only when it is
                // more than 0.01 units from the target point (squared distance over 0.0001), so a
                // still soldier causes no work.
                if ((markerTransform.position - position).sqrMagnitude > 0.0001f)
                {
                    markerTransform.position = position;
                    UI.Utils.TiltForTerrain(Context, _selectedCharacterMarker, SelectedCharacter.TacticalNav.FloorLayers);
                }
            }
            var hoveredActor = _hoverSelection.Actor as TacticalActor;
            // Hover rings are drawn only for a living, revealed actor other than the selected
            // soldier; every other case reaches the clearing code at the end.
            if (hoveredActor != null && hoveredActor.IsAlive && !Equals(hoveredActor, SelectedCharacter) && hoveredActor.TacticalActorViewBase.ShownMode == KnownState.Revealed)
            {
                var relationTo = this.SelectedCharacter.TacticalFaction.GetRelationTo(hoveredActor.TacticalFaction);
                // Friends and neutrals use their own hover cursor type; the ring is rebuilt only
                // when the type changed or its visual object is gone, then moved to the actor's
                // current position each update.
                if (relationTo == FactionRelation.Friend || relationTo == FactionRelation.Neutral)
                {
                    if (this._characterSelectionHover != null && hoveredActor.TacticalActorViewBase.TacticalActorViewBaseDef.HoverUICursor != this._characterSelectionHover.Type)
                    {
                        this._characterSelectionHover = null;
                    }
                    if (this._characterSelectionHover == null || this._characterSelectionHover.VisualObject == null)
                    {
                        if (hoveredActor.TacticalActorViewBase.TacticalActorViewBaseDef.HoverUICursor != GroundMarkerType.None)
                        {
                            this._characterSelectionHover = new GroundMarker(hoveredActor.TacticalActorViewBase.TacticalActorViewBaseDef.HoverUICursor, hoveredActor.Pos);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError($"{hoveredActor} has an invalid hover UI cursor.");
                        }

                        this.Context.View.Markers.SetGroundMarkers(GroundMarkerGroup.HoverContext, this._characterSelectionHover);
                        UI.Utils.TiltForTerrain(this.Context, this._characterSelectionHover, hoveredActor.NavigationComponent.FloorLayers);
                    }
                    this._characterSelectionHover.VisualObject.transform.position = hoveredActor.Pos + Vector3.up * Context.View.GroundMarkerVerticalOffset;
                }
                else
                {
                    // Enemies get a ring sized by agent radius: radius 1 or less gives EnemyHover,
                    // 1.5 gives EnemyHover3x3, 2.5 gives EnemyHover5x5.
                    GroundMarkerType type = GroundMarkerType.EnemyHover;
                    if (hoveredActor.NavigationComponent.AgentNavSettings.AgentRadius > 1f)
                        type = GroundMarkerType.EnemyHover3x3;
                    if (hoveredActor.NavigationComponent.AgentNavSettings.AgentRadius > 2f)
                        type = GroundMarkerType.EnemyHover5x5;

                    _enemyCharacterHoverSelection =
                        new GroundMarker(type, hoveredActor.Pos);
                    this.Context.View.Markers.SetGroundMarkers(GroundMarkerGroup.HoverContext, this._enemyCharacterHoverSelection);
                    UI.Utils.TiltForTerrain(this.Context, this._enemyCharacterHoverSelection, hoveredActor.NavigationComponent.FloorLayers);
                }
                return;

            }
            // Nothing worth a hover ring under the cursor, so the hover context markers and both
            // cached hover rings are dropped.
            this.Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.HoverContext);
            this._characterSelectionHover = null;
            this._enemyCharacterHoverSelection = null;
        }

        /// <summary>
        /// Maps named input events to actions; it returns true only when a gamepad Cancel closes
        /// the contextual menu, and false for all other events.
        /// </summary>
        protected override bool OnInputEvent(InputEvent ev)
        {
            // An input device change only switches module interfaces and hints; the same event can
            // still fall through to the checks below.
            if (ev.Type == InputEventType.InputTypeChanged)
            {
                _inputTypeModule.SetInputType(Context.View, ev.InputType);
                _abilitiesModule.SwitchModuleInterface(ev.InputType);
                _abilitiesModule.ShowGamepadHints(ev.InputType == InputType.Joystick);
                _navigationModule.SwitchButtonInterfaces(ev.InputType == InputType.Joystick);
                _weaponSelectionModule.SwitchInputHints(ev.InputType);
            }
            if (ev.Type == InputEventType.Pressed)
            {
                if (ev.Name == "NextCharacter")
                {
                    SelectNextCharacter();
                }
                else if (ev.Name == "PrevCharacter")
                {
                    SelectPrevCharacter();
                }
                else if (ev.Name == "EndTurn")
                {
                    EndTurn();
                }
                else if (ev.Name == "OptionsMenu")
                {
                    if (_contextualMenuModule.IsContextualMenuVisible)
                    {
                        CloseContextualMenu(false);
                    }
                    else
                    {
                        ShowOptions();
                    }
                }
                else if (ev.Name == "CycleWeapons")
                {
                    OnEquipmentSwitched();
                }
                else if (ev.Name == "Right Mouse Click Move" && ev.InputType == InputType.KeyboardMouse)
                {
                    OnRightClickMove();
                }
                else if (ev.Name == "Select" && ev.InputType == InputType.Joystick)
                {
                    OnSelectJoystickContextualMenuItem();
                }
                else if (ev.Name == "PutStandByOnCharacter" && ev.InputType == InputType.Joystick)
                {
                    if (_supressStandByInput)
                    {
                        _supressStandByInput = false;
                    }
                    else
                    {
                        ApplyStatusAbilityDef standByAbility = SharedData.GetSharedDataFromGame().SharedGameTags.StandByAbility;
                        ApplyStatusAbility ability = SelectedCharacter.GetAbilityWithDef<ApplyStatusAbility>(standByAbility);
                        if (ability != null && ability.IsEnabled())
                        {
                            ActivateAbility(ability, ability.GetTargets().First(), StateStackAction.ClearStackAndPush);
                        }
                    }
                }
                else if (ev.Name == "Cancel" && ev.InputType == InputType.Joystick)
                {
                    if (_contextualMenuModule.IsContextualMenuVisible)
                    {
                        CloseContextualMenu(true);
                        this._supressStandByInput = true;
                        return true;
                    }
                }
                else if (ev.Name == "SelectAbility" && ev.InputType == InputType.Joystick)
                {
                    _abilitiesModule.SelectFirstAvailableAbility(false);
                }
                else if (ev.Name.Contains("NumKey") && ev.InputType == InputType.KeyboardMouse)
                {
                    int keyNumber = -1;
                    if (int.TryParse(ev.Name.Last().ToString(), out keyNumber))
                    {
                        if (keyNumber <= 0)
                        {
                            return false;
                        }
                        _weaponSelectionModule.SetWeaponByIndex(SelectedCharacter.Equipments, keyNumber - 1);
                    }
                }
                else if (ev.Name == "SetEndTurnAbility")
                {
                    ApplyStatusAbilityDef standByAbilityDef = SharedData.GetSharedDataFromGame().SharedGameTags.StandByAbility;
                    ApplyStatusAbility apa = SelectedCharacter.GetAbilityWithDef<ApplyStatusAbility>(standByAbilityDef);
                    if (apa != null)
                    {
                        UIStateAbilitySelected state = new UIStateAbilitySelected(apa);
                        SwitchToState(state, StateStackAction.PushOnTop);
                    }
                }
                else if (ev.Name == "SetOverwatchAbility")
                {
                    OverwatchAbility ability = SelectedCharacter.GetAbility<OverwatchAbility>(SelectedCharacter.Equipments.SelectedEquipment);
                    if (ability != null && ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
                    {
                        UIStateOverwatchAbilitySelected state = new UIStateOverwatchAbilitySelected(ability);
                        SwitchToState(state, StateStackAction.PushOnTop);
                    }
                }
                else if (ev.Name == "SetReloadWeaponAbility")
                {
                    ReloadAbility ability = SelectedCharacter.GetAbility<ReloadAbility>(SelectedCharacter.Equipments.SelectedEquipment);
                    if (ability != null && ability.IsEnabled())
                    {
                        ActivateAbility(ability, ability.GetTargets().First(), StateStackAction.ClearStackAndPush);
                    }
                }
                else if (ev.Name == "SetInventoryAbility")
                {
                    InventoryAbility ability = SelectedCharacter.GetAbility<InventoryAbility>();
                    if (ability != null && ability.IsEnabled())
                    {
                        ActivateAbility(ability, null, StateStackAction.ClearStackAndPush);
                    }
                }
                else if (ev.Name == "SetShootAbility")
                {
                    // Both shoot hotkeys aim at the target remembered from the spotted bar, or
                    // pass null so ActivateAttackAbilityState picks one itself.
                    ActivateAttackAbilityState(false, _selectableTargets.FirstOrDefault());
                }
                else if (ev.Name == "SetShootAbilityFPS")
                {
                    ActivateAttackAbilityState(true, _selectableTargets.FirstOrDefault());
                }
                else if (ev.Name == "Hide UI Hotkey")
                {
                    TacticalUIOverlayController.ToggleUI();  
                }
                else if (ev.Name == "Show Item Labels" && ev.InputType == InputType.Joystick)
                {
                    //For inventory
                    if (SelectedCharacter.GetAbility<InventoryAbility>() != null)
                    {
                        Context.View.ToInventoryViewState();
                    }
                }
                else if (ev.Name == "Show Character Status Screen")
                {
                    ShowCharacterStatus(SelectedCharacter);
                }
                else if (ev.Name == "Change Level Ascend" && _contextualMenuModule.IsContextualMenuVisible)
                {
                    _contextualMenuModule.HoverPreviousItem();
                }
                else if (ev.Name == "Change Level Descend" && _contextualMenuModule.IsContextualMenuVisible)
                {
                    _contextualMenuModule.HoverNextItem();
                }
            }
            else if (ev.InputType == InputType.Joystick && ev.AxisChanged && _contextualMenuModule.IsContextualMenuVisible)
            {
                CloseContextualMenu(true);
            }

            return false;
        }

        /// <summary>
        /// Gamepad select confirms whichever menu entry is hovered, going through the same dispatch
        /// as a mouse pick.
        /// </summary>
        private void OnSelectJoystickContextualMenuItem()
        {
            if (!_contextualMenuModule.IsContextualMenuVisible)
            {
                return;
            }
            TacticalAbility ability = _contextualMenuModule.HoveredAbility;
            OnContextualItemSelected(ability);
        }

        #endregion

        /// <summary>
        /// Opens targeting for the default attack of the weapon in hand; a missing attack, or one
        /// disabled for any reason besides having no valid targets, does nothing, and bash goes
        /// through OnAbilitySelected.
        /// </summary>
        private void ActivateAttackAbilityState(bool fps, TacticalActorBase targetActor = null)
        {
            var attackAbility = SelectedCharacter.GetDefaultAttackAbilityForSelectedWeapon();
            if (attackAbility == null)
            {
                return;
            }
            if (!attackAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                return;
            }
            if (attackAbility is BashAbility)
            {
                this.OnAbilitySelected(attackAbility);
                return;
            }
            if (attackAbility is ShootAbility)
            {
                var sah = (ShootAbility) attackAbility;
                //the state should only use TacticalAbilityTarget with the given actorTarget if the ability isn't single attack ability
                TacticalActorBase t = targetActor;
                // Without a given actor, the first of the shoot ability's targets that is also in
                // the cached valid targets is used; with no cached targets, or no overlap,
                // shooting opens on the list without a preset target.
                if (t == null && _selectedValidTargets != null && _selectedValidTargets.Any())
                {
                    t = sah.GetTargets().FirstOrDefault((TacticalAbilityTarget target) =>
                        _selectedValidTargets?.FirstOrDefault((TacticalAbilityTarget selectedTarget) =>
                            selectedTarget.Actor == target.Actor) != null)?.Actor;
                }
                if (t != null)
                {
                    var state = new UIStateShoot(sah, this.SelectedCharacter, t,_selectedValidTargets, fps);
                    this.SwitchToState(state, StateStackAction.PushOnTop);
                }
                else
                {
                    var state = new UIStateShoot(sah, this.SelectedCharacter, _selectedValidTargets);
                    this.SwitchToState(state, StateStackAction.PushOnTop);
                }
            }
        }

        /// <summary>
        /// Cycles backwards through selectable actors with wrap-around: with 3 actors, index 0 goes
        /// to 2, and a selection missing from the list (IndexOf -1) also goes to the last one.
        /// </summary>
        private void SelectPrevCharacter()
        {
            _isCharacterAlreadyChased = false;

            IList<TacticalActor> actors = Context.View.GetSelectableActors().ToList();
            if (!actors.Any())
            {
                return;
            }

            int selectedCharacterIndex = actors.IndexOf(SelectedCharacter);
            selectedCharacterIndex = (selectedCharacterIndex > 0 ? selectedCharacterIndex - 1 : actors.Count - 1);
            
            var actor = actors[selectedCharacterIndex];
            _squadManagementModule.PlaySwitchSound();
            SnapCursorToActor(actor);
            SelectCharacter(actor);
        }

        /// <summary>
        /// Squad-module callback that cycles in the requested direction and returns whoever ends up
        /// selected.
        /// </summary>
        private TacticalActor SelectConsequentCharacter(bool forwardRotation)
        {
            if (forwardRotation)
            {
                SelectNextCharacter();
            }
            else
            {
                SelectPrevCharacter();
            }

            return SelectedCharacter;
        }

        /// <summary>
        /// Cycles forwards with wrap-around: with 3 actors index 2 goes to 0, and a selection
        /// missing from the list (-1) goes to index 0.
        /// </summary>
        private void SelectNextCharacter()
        {
            _isCharacterAlreadyChased = false;

            IList<TacticalActor> actors = Context.View.GetSelectableActors().ToList();
            if (!actors.Any())
            {
                return;
            }

            int selectedCharacterIndex = actors.IndexOf(SelectedCharacter);
            selectedCharacterIndex = (selectedCharacterIndex + 1) % actors.Count;
            
            var actor = actors[selectedCharacterIndex];
            SnapCursorToActor(actor);
            SelectCharacter(actor);
        }

        /// <summary>
        /// Only a gamepad needs the world cursor moved onto the new soldier; mouse users keep their
        /// pointer.
        /// </summary>
        private void SnapCursorToActor(TacticalActor actor)
        {
            if (Context.Input.InputType == InputType.Joystick)
            {
                PlanarScrollCamera cameraOfType = Context.CameraDirector.Manager.GetCameraOfType<PlanarScrollCamera>();
                cameraOfType.SnapWorldCursorToPosition(actor.Pos);
            }
        }

        /// <summary>
        /// Turns off item label input before the turn ends, plays the end-turn sound, then asks the
        /// viewer faction to end its turn; it is used by the hotkey, the end-turn button and the
        /// navigation bar.
        /// </summary>
        private void EndTurn()
        {
            //hides all the item labels of characters on the map
            if (SelectedCharacter != null)
            {
                foreach (var itemContainer in SelectedCharacter.Map.GetActors<ItemContainer>())
                {
                    itemContainer.UIItemContainerLabel.ShowItemLabelsInput = false;
                }
            }
            this._endTurnModule.PlayEndTurnSound();
            this.Context.View.ViewerFaction.RequestEndTurn();
        }

        private void ShowOptions()
        {
            this.SelectedCharacter.TacticalLevel.View.ToOptionsNewViewState();
        }

        private void RotateCameraCntrClockwise()
        {
            this.Context.CameraDirector.Hint(CameraHint.Rotate, -1);
        }

        private void RotateCameraClockwise()
        {
            this.Context.CameraDirector.Hint(CameraHint.Rotate, 1);
        }

        /// <summary>
        /// Draws the hover marker and previews the path cost for the hovered position; skipped
        /// while the move menu is open so the chosen move's preview stays.
        /// </summary>
        private void UpdateHoverSelection()
        {
            if (IsMoveTypeContextualMenuVisible)
            {
                return;
            }
            // The hover point is lifted by the marker offset, and valid moves are matched against
            // this lifted point with a 0.2 tolerance, wider than the 0.1 used for clicks.
            Vector3 hoverPos = this._hoverSelection.ActionGridPos + Vector3.up * this.Context.View.GroundMarkerVerticalOffset;
            ActorMoveAbility?.SceneViewElement.DrawHoverMarker(this.Context, hoverPos, SelectedCharacter.Pos, null);
            if (this.ValidMoves != null)
            {

                var validMove = ValidMoves.Find(move => move.Position.Equals(hoverPos, 0.2f));

                if (validMove != null)
                {
                    // A reachable position previews its path length and AP left; an unreachable
                    // one clears the prediction and uses GetApLeft(true).
                    this._actionBarModule.SetPredictions(validMove.PathLength, validMove);
                    this._squadManagementModule.UpdateApLeftValue(_actionBarModule.GetApLeft(false));
                }
                else
                {
                    this._actionBarModule.ResetPrediction();
                    this._squadManagementModule.UpdateApLeftValue(_actionBarModule.GetApLeft(true));
                }
            }
        }

        /// <summary>
        /// Refreshes the soldier's action markers and then redraws hovered-ability markers with no
        /// ability, removing any left from an earlier hover.
        /// </summary>
        private void UpdateActionMarkers()
        {
            TacUtil.UpdateActionMarkers(SelectedCharacter, this.Context);
            TacUtil.UpdateHoveredAbilityActionMarkers(SelectedCharacter, this.Context, null);
        }

        /// <summary>
        /// Fills _selectedValidTargets and the spotted bar; a null result means the weapon does not
        /// aim at actors, and callers treat null as "no per-actor targets".
        /// </summary>
        private void UpdateValidShootTargets(ShootAbility shootAbility)
        {
            List<TacticalAbilityTarget> allEnemiesVisibleToAlis;
            // With no shoot ability, or one that targets the ground, the bar lists every enemy in
            // the soldier's line of sight with no valid-target marking, and the cache is set to
            // null.
            if (shootAbility == null || TacticalViewState.IsTargetingGround(shootAbility))
            {
                allEnemiesVisibleToAlis = TacticalViewState.GetActorsInLOS(this.SelectedCharacter, FactionRelation.Enemy, false).Select((TacticalActorBase a) =>
                        new TacticalAbilityTarget(a)).ToList<TacticalAbilityTarget>();
                TacticalViewState.SortTargets(SelectedCharacter.Pos, allEnemiesVisibleToAlis);
                this._spottedEnemiesModule.SetAllEnemies(allEnemiesVisibleToAlis, null, null);
                this._selectedValidTargets = null;
            }
            else
            {
                // The list instance is reused when it exists; only targets that carry an actor are
                // kept, so position-only targets never reach the cache.
                if (this._selectedValidTargets == null)
                {
                    this._selectedValidTargets = new List<TacticalAbilityTarget>();
                }
                else
                {
                    this._selectedValidTargets.Clear();
                }
                this._selectedValidTargets.AddRange(from t in shootAbility.GetTargets()
                                                    where t.Actor != null
                                                    select t);
                // Line of sight here is taken from the shoot ability's origin data, and the bar
                // highlights the valid target matching the first remembered spotted click, if any.
                allEnemiesVisibleToAlis = TacticalViewState.GetActorsInLOS(this.SelectedCharacter, shootAbility.OriginTargetData).Select((TacticalActorBase a) =>
                        new TacticalAbilityTarget(a)).ToList<TacticalAbilityTarget>();
                TacticalViewState.SortTargets(SelectedCharacter.Pos, allEnemiesVisibleToAlis);
                TacticalAbilityTarget selectedAbilityTarget = null;
                if (_selectableTargets.Count > 0)
                {
                    var shootingTarget = _selectableTargets[0];
                    selectedAbilityTarget = _selectedValidTargets.FirstOrDefault((TacticalAbilityTarget t) => t.Actor == shootingTarget);
                }
                this._spottedEnemiesModule.SetAllEnemies(allEnemiesVisibleToAlis, _selectedValidTargets, selectedAbilityTarget);
            }
        }

        /// <summary>
        /// Rebuilds the map from move positions to the bash targets reachable from each; it stays
        /// empty when the bash ability is missing or disabled for reasons other than having no
        /// targets.
        /// </summary>
        private void UpdateValidMoveAndBashTargets(BashAbility bashAbility)
        {
            _selectedValidMoveAndBashTargets.Clear();
            if (bashAbility == null || !bashAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                return;
            }
            if (bashAbility.HasValidTargets)
            {
                // The soldier's own position is stored with path length 0 when something can be
                // hit without moving; MoveAndActivateAbility detects this entry and bashes in
                // place.
                _selectedValidMoveAndBashTargets.Add(new MoveAbilityTargetData(SelectedCharacter.Pos, 0.0f),
                    bashAbility.GetTargets().ToList());//we can hit something from here
            }
            if (!HasValidMoves)
            {
                return;
            }

            // Only reachable positions in action range are checked, shortest path first, and a
            // position is cached only if at least one target can be hit from it.
            var moveAbilityTargetDatas = ValidMoves
                .Where(md => md.IsActorInActionRange(SelectedCharacter, bashAbility)).OrderBy(md => md.PathLength);
            foreach (var moveAbilityTargetData in moveAbilityTargetDatas)
            {
                var attackTargets = bashAbility.GetTargetsAt(moveAbilityTargetData.Position).ToList();

                if (attackTargets.Count > 0)
                {
                    _selectedValidMoveAndBashTargets.Add(moveAbilityTargetData,
                        attackTargets); //we can hit something from here
                }
            }
        }

        /// <summary>
        /// Crates on the spotted bar are revealed actors of the level's environment faction that
        /// have a CrateComponent and at least one item in their ItemContainer; empty crates are
        /// left out.
        /// </summary>
        private void UpdateCratesUiIcons(TacticalActor actor)
        {
            IEnumerable<TacticalActorBase> actorsInRevealedState = actor.TacticalFaction.Vision.GetKnownActors(KnownState.Revealed, FactionRelation.All, false).Where(a => a.TacticalFaction.TacticalFactionDef == actor.TacticalLevel.TacticalLevelControllerDef.EnvironmentFaction);
            List<TacticalActorBase> validCrateActors = new List<TacticalActorBase>();
            foreach(TacticalActorBase tacticalActorBase in actorsInRevealedState)
            {
                if(tacticalActorBase != null && tacticalActorBase.GetComponent<CrateComponent>() != null)
                {
                    if(tacticalActorBase.GetComponent<ItemContainer>().Inventory.Items.Count > 0)
                    {
                        validCrateActors.Add(tacticalActorBase);
                    }
                }
            }
            _spottedEnemiesModule.AddCrateObjects(validCrateActors);
        }

        /// <summary>
        /// Adds the targets of each heal-trait ability that comes from the equipment in hand;
        /// abilities from other equipment add nothing.
        /// </summary>
        private void UpdateHealingTargetIcons(TacticalActor actor)
        {
            foreach (var ability in actor.GetAbilities<TacticalAbility>())
            {
                if (ability.Source == SelectedCharacter.Equipments.SelectedEquipment && ability.TraitsToApply.Contains("heal"))
                {
                    List<TacticalActorBase> healingTargets = ability.GetTargets().Select(a => (TacticalActorBase) a.Actor)
                        .ToList();
                    _spottedEnemiesModule.AddHealingObjects(healingTargets);
                }
            }
        }

        /// <summary>
        /// Navigation bar buttons map onto the same actions as the matching hotkeys; save and load
        /// call the view's quick save and quick load.
        /// </summary>
        private void OnNavigationButtonPress(NavigationButtons button)
        {
            switch (button)
            {
                case NavigationButtons.PrevCharacter:
                    this.SelectPrevCharacter();
                    break;
                case NavigationButtons.NextCharacter:
                    this.SelectNextCharacter();
                    break;
                case NavigationButtons.EndTurn:
                    this.EndTurn();
                    break;
                case NavigationButtons.Save:
                    this.Context.View.QuickSaveGame();
                    break;
                case NavigationButtons.Load:
                    this.Context.View.QuickLoadGame();
                    break;
                case NavigationButtons.ShowOptions:
                    this.ShowOptions();
                    break;
                case NavigationButtons.RotateCameraClockwise:
                    this.RotateCameraClockwise();
                    break;
                case NavigationButtons.RotateCameraCntrClockwise:
                    this.RotateCameraCntrClockwise();
                    break;
            }
        }

        /// <summary>
        /// Set by the ability hover handler and read by UpdateState to keep an ability's AP preview
        /// while the pointer is over GUI.
        /// </summary>
        private bool _isAbilityHovered;
        /// <summary>
        /// Holds the spotted target from a first click, at most one entry; created fresh by
        /// SelectCharacter and read by the second click and the shoot hotkeys.
        /// </summary>
        private List<TacticalActorBase> _selectableTargets;

        /// <summary>
        /// Cached valid shoot targets for the equipment in hand; null when the current attack does
        /// not aim at actors.
        /// </summary>
        private List<TacticalAbilityTarget> _selectedValidTargets;

        /// <summary>
        /// Looked up anew on every access and null when no soldier is selected.
        /// </summary>
        private MoveAbility ActorMoveAbility => this.SelectedCharacter?.GetAbility<MoveAbility>();

        private bool HasValidMoves => this.ActorMoveAbility != null && this.ActorMoveAbility.IsEnabled() && this.ActorMoveAbility.HasValidTargets;

        /// <summary>
        /// Builds a new list on every access, so callers that use it several times keep a copy;
        /// null when there is no enabled move ability.
        /// </summary>
        private List<MoveAbilityTargetData> ValidMoves
        {
            get
            {
                if (this.ActorMoveAbility != null && this.ActorMoveAbility.IsEnabled())
                {
                    return this.ActorMoveAbility.GetTargetsData().ToList<MoveAbilityTargetData>();
                }
                return null;
            }
        }

        private bool IsMoveTypeContextualMenuVisible => _contextualMenuModule.IsContextualMenuVisible &&
                                                        _contextualMenuModule.IsMoveMenuType;

        /// <summary>
        /// Key is a move position with its path length, value the bash targets hittable from there;
        /// filled by UpdateValidMoveAndBashTargets and read by the contextual menu handlers.
        /// </summary>
        private readonly Dictionary<MoveAbilityTargetData, List<TacticalAbilityTarget>>
            _selectedValidMoveAndBashTargets =
                new Dictionary<MoveAbilityTargetData, List<TacticalAbilityTarget>>();

        private TacticalFaction CurrentFaction => Context.LevelController.CurrentFaction;

        /// <summary>
        /// Stored on the shared view, so the selection is visible to other view states and survives
        /// this state's exit.
        /// </summary>
        private TacticalActor SelectedCharacter
        {
            get { return Context.View.SelectedActor; }
            set { Context.View.SelectedActor = value; }
        }
    }
}
