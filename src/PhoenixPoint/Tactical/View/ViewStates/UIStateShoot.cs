/*
 * Runs the aiming step of a shot in tactical combat: it holds the chosen shoot ability, the
 * shooter and a list of valid targets, and drives the camera, markers, crosshair, health-bar
 * damage preview and target list while the player picks a target. EnterState chooses one of three
 * paths: hand off to a first-person state, follow the cursor over ground positions, or cycle
 * through actor targets. SetShootTarget is the single place where the current target changes, and
 * it tears down the previous target's visuals before building the new ones. Every module event
 * that InitState subscribes is unsubscribed again in ExitState. Confirming the shot activates the
 * ability, and the finished-execution handler replaces this state with a fresh UIStateShoot so the
 * player can fire a follow-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Input;
using Base.UI;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using Cinemachine;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.UI.Abilities;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewModules;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewStates
{
    public partial class UIStateShoot : TacticalViewState
    {
        /// <summary>
        /// Actors that currently show a health-bar prediction, and a highlight when ground
        /// targeting. ClearAffectedActors undoes both and empties the list. Entries are only added
        /// while the def's UpdatePrediction is on, so the early return in ClearAffectedActors never
        /// leaves stale entries.
        /// </summary>
        private readonly List<TacticalActorBase> _affectedActors = new List<TacticalActorBase>();

        protected TacticalAbility _ability;
        private TacticalActor _shootOrigin;
        /// <summary>
        /// New target objects built in the constructor. The list is null when a ground-targeting
        /// weapon was chosen. It shrinks at run time: GetDefaultTarget drops dead actors,
        /// UpdateState removes targets that stop being revealed, and SwitchToFollowupShootState
        /// keeps only enemies.
        /// </summary>
        protected List<TacticalAbilityTarget> _selectedValidShoots;
        /// <summary>
        /// Written only by UpdateGroundTargetState, so in actor-targeting mode OnSelect reads
        /// whatever value it still holds.
        /// </summary>
        private SelectionInfo _hoverSelection;
        /// <summary>
        /// Created in InitState at a far-off point and moved under the target actor by
        /// SetShootTarget, so it only becomes visible once a non-mounted target is chosen.
        /// </summary>
        private GroundMarker _enemySelectedMarker;
        /// <summary>
        /// Set in EnterState when the weapon's ability targets positions. It picks the
        /// cursor-driven update and confirm paths, and it blocks free camera and UI hiding.
        /// </summary>
        private bool _groundTargeting;
        /// <summary>
        /// Must be set through SetExitImmediately before the state is entered. EnterState then pops
        /// back to the previous state before any setup runs.
        /// </summary>
        private bool _exitImmediately;
        /// <summary>
        /// Cached once in InitState. UpdateState only runs the per-frame prediction and visibility
        /// check for actor targets while this is true.
        /// </summary>
        private bool _shootAbilityEnabled;

        /// <summary>
        /// Starts as a lock holding no actors. In ground mode EnterState adds every actor in line
        /// of sight, and ExitState disposes it.
        /// </summary>
        protected IMultiForceTargetableLock _targetableLocker;
        /// <summary>
        /// Crosshair and chance-to-hit objects are registered with the level's
        /// UIObjectTrackersController when created and handed back to it by the Destroy helpers.
        /// </summary>
        private GameObject _targetCrosshair;
        private GameObject _targetChanceToHitText;
        private ConeAbilitySceneViewElement _targetConeSceneViewElement;
        /// <summary>
        /// Aiming cone toward the current target. It is null until SetShootTarget computes it and
        /// again after DestroyCrosshair. Crosshair sizing only runs while it has a value.
        /// </summary>
        private Cone? _aimCone;

        /// <summary>
        /// Set by the ActivateAbility override. When true, ExitState leaves the shooter's facing
        /// and the Aim camera hint as they are instead of resetting them.
        /// </summary>
        protected bool _abilityActivated;
        /// <summary>
        /// Set on a "Select" press and cleared on release and on exit.
        /// </summary>
        protected bool _mouseButtonDown;
        /// <summary>
        /// Requests the first-person camera: ShouldTransitionToFreeCam answers true while it is
        /// set, and UpdateState does nothing.
        /// </summary>
        protected bool _gotoFPS;

        /// <summary>
        /// When false, SetShootTarget and SimulateDamagePrediction still compute _aimCone for
        /// crosshair sizing but do not draw it.
        /// </summary>
        [ConsoleVariable(
            Alias = "draw_aiming_cone",
            Description = "if true - will draw aiming cone when in third person aiming")]
        public static bool DrawAimingCone = true;


        /// <summary>
        /// Each of these module shortcuts reads the shared _tacticalModules on every access, so
        /// they always point at the current module instances.
        /// </summary>
        protected UIModuleSpottedEnemies _spottedEnemiesModule => _tacticalModules.SpottedEnemiesModule;
        protected UIModuleAbilityConfirmationButton _abilityConfirmationButtonModule => _tacticalModules.AbilityConfirmationButtonModule;
        protected UIModuleAbilities _abilitiesModule => _tacticalModules.AbilitiesModule;
        protected UIModuleFreeFirstPersonShooting _freeFirstPersonShootingModule => _tacticalModules.FreeFirstPersonShootingModule;
        private UIModuleSquadManagement _squadManagementModule => _tacticalModules.SquadManagementModule;
        private UIModuleWeaponSelection _weaponSelectionModule => _tacticalModules.WeaponSelectionModule;
        private UIModuleActionBar _actionBarModule => _tacticalModules.ActionBarModule;
        private UIModuleShootingHints _shootingHintsModule => _tacticalModules.ShootingHintsModule;
        private UIModuleInputType _inputTypeModule => _tacticalModules.InputTypeModule;
        protected UIModuleShootTargetHealthbar _shootTargetHealthBarModule => _tacticalModules.ShootTargetHealthBar;

        /// <summary>
        /// Null when _ability is not a ShootAbility. Most of the state dereferences it directly, so
        /// the ability passed in is expected to be a shoot ability.
        /// </summary>
        protected ShootAbility _shootAbility => _ability as ShootAbility;

        /// <summary>
        /// In actor mode this is one of the entries of _selectedValidShoots; GetDefaultTarget
        /// checks membership by reference. In ground mode it is the weapon-adjusted target built
        /// from the cursor, and it can be null.
        /// </summary>
        public TacticalAbilityTarget AbilityTarget { get; protected set; }
        protected TacticalActorBase _abilityTargetActor => AbilityTarget?.GetTargetActor();

        private TacticalFaction CurrentFaction => Context.LevelController.CurrentFaction;
        /// <summary>
        /// Passed to the situation cache when asking for the per-target prediction; subclasses can
        /// override it to turn the simulation off.
        /// </summary>
        protected virtual bool _useSimulation => true;

        /// <summary>
        /// Reads and writes the view's selected actor, so changing it here changes the selection
        /// for every other view state too.
        /// </summary>
        protected TacticalActor SelectedActor
        {
            get => Context.View.SelectedActor;
            set => Context.View.SelectedActor = value;
        }

        /// <summary>
        /// When set, a position-based activation only goes ahead if this accepts the target
        /// position snapped to the map grid.
        /// </summary>
        public ForcedSelectionTarget ForcedSelectionTarget { get; set; }


        /// <summary>
        /// Builds a new TacticalAbilityTarget for each incoming target, so clearing PositionToApply
        /// and stamping the ability's attack type below changes those new objects rather than the
        /// entries of the caller's list.
        /// </summary>
        public UIStateShoot(TacticalAbility selectedAbility, TacticalActor shootOrigin,
            List<TacticalAbilityTarget> selectedValidShoots)
        {
            _ability = selectedAbility;
            _shootOrigin = shootOrigin;
            _selectedValidShoots = selectedValidShoots?.Select(t => new TacticalAbilityTarget(t)).ToList();
            _targetableLocker = new MultiForceDummyTargetableLock();
            if (_selectedValidShoots != null)
            {
                foreach (TacticalAbilityTarget target in _selectedValidShoots)
                {
                    TacticalAbilityTarget.ResetPosition(ref target.PositionToApply);
                    // Every target gets the attack type of the current shoot ability, whatever
                    // type it carried before.
                    target.AttackType = _shootAbility.AttackType;
                }
            }
        }

        /// <summary>
        /// Chains to the main constructor, then preselects the list entry whose Actor is
        /// selectedEnemy. gotoFPS is kept so that EnterState and InitCamera jump straight to the
        /// first-person state.
        /// </summary>
        public UIStateShoot(TacticalAbility selectedAbility, TacticalActor shootOrigin, TacticalActorBase selectedEnemy,
            List<TacticalAbilityTarget> selectedValidShoots, bool gotoFPS = false)
            : this(selectedAbility, shootOrigin, selectedValidShoots)
        {
            // The truth test on selectedEnemy decides whether a match is searched for at all; a
            // false result leaves AbilityTarget null.
            AbilityTarget = selectedEnemy
                ? _selectedValidShoots.FirstOrDefault(t => t.Actor == selectedEnemy)
                : null;
            _gotoFPS = gotoFPS;
            // A missing match only counts as an error for actor-targeting abilities. A
            // position-targeting ability may be given an enemy that is not in its list without
            // logging anything.
            if (!(selectedAbility is ShootAbility shootAbility && shootAbility.CheckTargets(TargetResult.Position))
                && selectedEnemy != null && AbilityTarget == null)
            {
                string targets = string.Join("\n", _selectedValidShoots);
                Debug.LogError(
                    $"UIStateShoot initialized with target actor {selectedEnemy}, but it is not found in the valid targets list:\n{targets}");
            }
        }

        /// <summary>
        /// Switches the current target, where null means no target. The previous target's health
        /// bar, crosshair and hit-chance text are cleared first, while _abilityTargetActor still
        /// points at the old actor. A disabled ability forces null. For a real target it then sets
        /// the time scale, aim cone, damage range text, prediction, ground marker, spotted-enemy
        /// highlight and shooter facing, in that order.
        /// </summary>
        protected void SetShootTarget(TacticalAbilityTarget abilityTarget)
        {
            if (_abilityTargetActor)
            {
                _shootTargetHealthBarModule.HealthBar.Done();
                _shootTargetHealthBarModule.HealthBar.DamagePrediction = null;
            }

            if (_targetCrosshair)
            {
                DestroyCrosshair();
            }

            if (_targetChanceToHitText)
            {
                DestroyChanceToHitText();
            }

            if (!_ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                abilityTarget = null;
            }

            AbilityTarget = abilityTarget;
            // The target health-bar panel is shown only while there is a target; with null the
            // method stops after hiding it.
            _shootTargetHealthBarModule.ModulePanel.SetActive(_abilityTargetActor != null);
            if (_abilityTargetActor == null) return;

            // The time scale drops to the first-person value for body-part aiming or
            // first-person-layout targets and is 1 otherwise; see GetTimescale.
            Context.LevelController.Timing.Scale = GetTimescale(_abilityTargetActor);

            // The cone is computed even when it is not drawn, because CreateCrosshair later uses
            // it to size the crosshair.
            _aimCone = _shootAbility.Weapon.GetConeToTarget(SelectedActor, _shootAbility, AbilityTarget);
            if (DrawAimingCone && _targetConeSceneViewElement != null)
            {
                _targetConeSceneViewElement.DrawHoverMarker(Context, null, _aimCone);
            }

            _shootTargetHealthBarModule.TargetNameText.text = _abilityTargetActor.DisplayName.ToUpper();
            _shootTargetHealthBarModule.HealthBar.Init(_abilityTargetActor);

            if (GetMinMaxPossibleDamage(_shootAbility, _abilityTargetActor, out float minPossibleDamage,
                    out float maxPossibleDamage))
            {
                int currentCharges = _shootAbility.Weapon.CommonItemData.CurrentCharges;
                // Number of hits shown with the damage range: shots per burst times projectiles
                // per shot, capped by the ammo left and never below 1. For example, 3 shots × 2
                // projectiles with 4 charges gives min(6, 4) = 4; with 0 charges it gives 1.
                int totalDamageOutput = Mathf.Max(Mathf.Min(_shootAbility.Weapon.AutoFireShotsCount * _shootAbility.Weapon.ProjectilesPerShot, currentCharges), 1);
                _shootTargetHealthBarModule.SetDamagePredictionText(
                    minPossibleDamage,
                    maxPossibleDamage,
                    totalDamageOutput);
            }
            else
            {
                _shootTargetHealthBarModule.ClearDamagePredictionText();
            }

            // updateUIElement is true here, so the prediction skips the hit-chance text branch and
            // resets the affected actors to just this target.
            SimulateDamagePrediction(_shootAbility.Weapon, AbilityTarget.ShootFromPos, AbilityTarget, true);

            // Mounted targets get no ground marker; instead the team marker group is cleared.
            if (!_abilityTargetActor.IsMounted)
            {
                Context.View.Markers.SetGroundMarkers(GroundMarkerGroup.Team, _enemySelectedMarker);
                _enemySelectedMarker.VisualObject.transform.position = _abilityTargetActor.Pos;
            }
            else
            {
                Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Team);
            }

            _spottedEnemiesModule.SetSelectedTarget(_abilityTargetActor);

            FaceEnemy(AbilityTarget);
        }

        /// <summary>
        /// Re-points AbilityTarget at this state's own list entry for the same actor, without
        /// refreshing any visuals. It becomes null when the actor is not in the list or the target
        /// is null.
        /// </summary>
        public void TransferSelectedShootTarget(TacticalAbilityTarget target)
        {
            AbilityTarget = target != null ? _selectedValidShoots.FirstOrDefault(t => t.Actor == target.Actor) : null;
        }

        /// <summary>
        /// Damage range against one target. A target that is not a TacticalActor gets a single
        /// value, weapon damage minus its armor, which can be negative. For a TacticalActor, each
        /// body-part shoot target is checked: max tracks the highest part damage, starting from 0,
        /// and min tracks the lowest, clamped at 0. Example: damage 30 and part armors 10, 20, 0
        /// give parts 20, 10, 30, so min is 10 and max is 30.
        /// </summary>
        private static bool GetMinMaxPossibleDamage(ShootAbility shootAbility, TacticalActorBase targetActorBase,
            out float minPossibleDamage, out float maxPossibleDamage)
        {
            minPossibleDamage = shootAbility.Weapon.GetDamage();
            maxPossibleDamage = 0;
            TacticalActor targetActor = targetActorBase as TacticalActor;
            if (targetActor == null)
            {
                minPossibleDamage = maxPossibleDamage = shootAbility.Weapon.GetDamage() - targetActorBase.GetArmor();
                return true;
            }

            TacticalAbilityTarget tacticalAbilityTarget = new TacticalAbilityTarget(targetActor, AttackType.Regular);
            // A temporary targetable lock over every tactical actor on the map is held while the
            // body-part targets are listed, and the using block releases it when the loop ends.
            using (new MultiForceDummyTargetableLock(
                shootAbility.TacticalActorBase.Map.GetActors<TacticalActor>(null)))
            {
                foreach (TacticalAbilityTarget partTarget in shootAbility.Weapon.GetShootTargets(
                             tacticalAbilityTarget, null, null))
                {
                    float partDamage = shootAbility.Weapon.GetDamage() -
                                partTarget.TacticalItem.GetDamageReceiverForHit(
                                    partTarget.TacticalItem.GetAimPoint().position, Vector3.up).GetArmor();
                    if (partDamage > maxPossibleDamage)
                    {
                        maxPossibleDamage = partDamage;
                    }

                    if (partDamage < minPossibleDamage)
                    {
                        minPossibleDamage = Mathf.Max(partDamage, 0);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only has an effect if called before the state enters.
        /// </summary>
        public void SetExitImmediately()
        {
            _exitImmediately = true;
        }

        /// <summary>
        /// Entry flow: stop early if asked to; in actor mode, hand off to first person or go back
        /// when there are no targets; in ground mode, lock the visible actors and aim from the
        /// cursor. Both surviving paths end in InitState.
        /// </summary>
        protected override void EnterState()
        {
            // This is set even when the state exits immediately, so the first-person module always
            // knows the last shoot ability.
            _freeFirstPersonShootingModule.SelectedAbility = _ability as ShootAbility;

            if (_exitImmediately)
            {
                SwitchToPreviousState();
                return;
            }

            // With no weapon, _groundTargeting stays false and the actor-targeting path is taken.
            if (_shootAbility.Weapon != null)
            {
                _groundTargeting = _shootAbility.CheckTargets(TargetResult.Position);
            }

            if (!_groundTargeting)
            {
                // This check comes before the empty-list check because an empty valid-target list
                // is itself a reason to go to first person; only when that is not allowed does an
                // empty list send the player back.
                if (ShouldTransitionToFreeCam())
                {
                    EnterFpsCamera();
                    return;
                }

                if (_selectedValidShoots.Count == 0)
                {
                    SwitchToPreviousState();
                    return;
                }

                // The cone element is only fetched in actor mode. In ground mode it stays null,
                // which turns off cone drawing in SetShootTarget and SimulateDamagePrediction.
                _targetConeSceneViewElement = _shootingHintsModule.GetConeElement(_shootAbility);
            }
            else
            {
                _shootTargetHealthBarModule.ModulePanel.SetActive(false);
                // Actors in line of sight of any relation. Living ones always count; dead ones
                // count only while their die ability keeps the body visible. A dead actor with no
                // DieAbility is dropped, because null compared with false is false.
                IEnumerable<TacticalActorBase> actorsInLOS = GetActorsInLOS(_shootAbility.TacticalActorBase,
                    FactionRelation.All, true).Where(a =>
                {
                    if (a.IsAlive) return true;
                    DieAbility dieAbility = a.GetAbility<DieAbility>();
                    if (dieAbility?.DieAbilityDef.MakeBodyInvisible == false)
                        return true;
                    return false;
                });
                _targetableLocker.Add(actorsInLOS);
                PlanarScrollCamera planarScrollCamera =
                    Context.CameraDirector.Manager.CurrentBehavior as PlanarScrollCamera;
                if (planarScrollCamera != null)
                {
                    // The cursor target is computed first, so the camera can decide whether to
                    // chase. The shooter is chased when there is no target or the target falls
                    // outside the 0..1 viewport, for example at x = 1.2.
                    UpdateGroundTargetState();
                    if (AbilityTarget != null)
                    {
                        Vector2 viewportPoint =
                            planarScrollCamera.Camera.WorldToViewportPoint(AbilityTarget.GetWorkingPosition());
                        if (viewportPoint.x < 0 || 1f < viewportPoint.x || viewportPoint.y < 0
                            || 1f < viewportPoint.y)
                        {
                            SelectedActor.TacticalActorViewBase.DoCameraChase(false, false, false, false);
                        }
                    }
                    else
                    {
                        SelectedActor.TacticalActorViewBase.DoCameraChase(false, false, false, false);
                    }
                }


                // Raises the ground-targeting shooting sound event on the shooter when ground
                // aiming starts.
                SharedTacticalSoundEventsDef sharedSoundEvents = SharedData.GetSharedDataFromGame().SharedSoundEvents;
                SelectedActor.TacActorEventusComponent
                    .RaiseEvent(sharedSoundEvents.ShootingWithGroundTargetingWeapon);
            }

            // Refreshes the shooter's action-point display in the squad panel.
            _squadManagementModule.UpdateSelectedActorAPValue(SelectedActor);

            InitState();
        }

        /// <summary>
        /// Setup shared by both targeting modes and callable by subclasses. Each event handler
        /// added here, and the abilities handler added in InitSpecificUI, is removed in ExitState,
        /// so the two methods must stay paired.
        /// </summary>
        protected void InitState()
        {
            Context.View.MainUILayer.SetActiveState("ShootTarget");
            Context.View.SetInputState("AbilitySelected");
            _inputTypeModule.SetInputType(Context.View, Context.Input.InputType);
            Context.View.SetOverwatchVisuals(true, false, false);

            TacticalUIOverlayController.SetGradientAnimation(1);

            _ability.SceneViewElement.DrawTargetMarkers(Context);

            // The marker starts far off the map and stays hidden until SetShootTarget moves it
            // under a target.
            _enemySelectedMarker = new GroundMarker(GroundMarkerType.AttackGround, Vector3.one * -1000, 0f);
            Context.View.Markers.SetGroundMarkers(GroundMarkerGroup.Team, _enemySelectedMarker);

            // The confirmation button is hidden when the ability's view def asks for it. The last
            // argument passes whether the first-person button can be used.
            _abilityConfirmationButtonModule.SetAbility(_ability, true,
                !_ability.TacticalAbilityDef.ViewElementDef.HideConfirmationButton, CanEnterFreeCam());
            _abilityConfirmationButtonModule.SetDescriptionApAndWpValues(_ability);
            _abilityConfirmationButtonModule.OnAbilityConfirmed += OnAbilityButtonClicked;
            _abilityConfirmationButtonModule.OnAlternateAbility += OnFPSButtonClicked;

            _weaponSelectionModule.SwitchInputHints(Context.Input.InputType);

            _squadManagementModule.OnSquadMemberSwitched += OnSquadMemberSwitched;
            _squadManagementModule.OnSelectConsequentCharacterEvent += SelectConsequentCharacter;
            _squadManagementModule.OnSwitchCharacterHotkeyClick += OnSwitchCharacterHotkeyClickHandler;
            _squadManagementModule.SetSquad(Context.Map.GetTacActors<TacticalActor>(CurrentFaction).ToList(),
                _shootOrigin);
            Context.View.UpdateSquadMembersActionAndWillPoints();
            _weaponSelectionModule.SetWeapons(_shootOrigin.Equipments, Context.Input.InputType);
            _weaponSelectionModule.OnEquipmentSelected += OnEquipmentSelected;
            _weaponSelectionModule.OnEquipmentSwitched += OnEquipmentSwitched;

            _spottedEnemiesModule.OnSpottedTargetSelected += EnemySelected;

            _spottedEnemiesModule.ResetTargetButtons();
            _spottedEnemiesModule.ShowGamepadEnemyCycleButtons(false);

            // Valid shots and all visible actors are sorted by the same SortTargets call from the
            // shooter's position before both are handed to the spotted-enemies module.
            if (_selectedValidShoots != null)
            {
                SortTargets(_shootAbility.Actor.Pos, _selectedValidShoots);
            }

            // Every actor in line of sight under the ability's origin target data, wrapped as
            // Regular targets, so the module can list visible actors next to the ones that can
            // actually be shot.
            List<TacticalAbilityTarget> actorsInFullLOS = GetActorsInLOS(_shootAbility.TacticalActorBase,
                _shootAbility.OriginTargetData, false).Select(a =>
                new TacticalAbilityTarget(a, AttackType.Regular)).ToList();

            SortTargets(_shootAbility.Actor.Pos, actorsInFullLOS);
            _spottedEnemiesModule.SetAllEnemies(actorsInFullLOS, _selectedValidShoots, null);

            _spottedEnemiesModule.ShowGamepadEnemyCycleButtons(Context.Input.InputType ==
                                                               InputType.Joystick);

            _shootAbilityEnabled =
                _shootAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter);
            // A default target is only picked for enabled abilities that target actors and have a
            // list; otherwise the state starts with no target.
            if (_shootAbilityEnabled && _selectedValidShoots != null &&
                _shootAbility.OriginTargetData.TargetResult == TargetResult.Actor)
            {
                InitAbilityTargetActor();
                _shootingHintsModule.ShowBasicHints(true);
            }
            // Runs after the target setup; it does nothing in ground mode or when the ability is
            // disabled.
            HideUiIndicators();

            // Needs AbilityTarget, so it must come after InitAbilityTargetActor.
            CalculateReturnFirePredictions();

            _actionBarModule.ResetPrediction();
            _actionBarModule.SetPredictions(_shootAbility.PredictionActionPointCost);

            InitSpecificUI();
        }

        /// <summary>
        /// Used by SwitchToFollowupShootState to keep only enemy targets.
        /// </summary>
        private bool IsEnemyTarget(TacticalAbilityTarget x) => x.Actor.RelationTo(SelectedActor).HasFlag(FactionRelation.Enemy);

        /// <summary>
        /// Subclass hook that runs last in InitState. The base version shows the confirmation
        /// button and wires the ability bar, whose handler ExitState removes.
        /// </summary>
        protected virtual void InitSpecificUI()
        {
            _abilityConfirmationButtonModule.ShowModule();

            _abilitiesModule.SelectedAbility = _ability;
            _abilitiesModule.OnAbilitySelected += AbilitySelected;
            _abilitiesModule.SetAbilities(_shootOrigin, Context.Input);
            _abilitiesModule.ShowGamepadHints(Context.Input.InputType == InputType.Joystick);
        }

        /// <summary>
        /// Prunes dead actors from the list for good, then picks a target. An empty list gives
        /// null. With no live current target the first entry wins. A live current target is kept
        /// only if that same object is in the list; otherwise an error is logged and null is
        /// returned.
        /// </summary>
        protected virtual TacticalAbilityTarget GetDefaultTarget()
        {
            _selectedValidShoots = _selectedValidShoots.Where(x => !x.Actor.IsDead).ToList();
            if (Global.IsEmpty(_selectedValidShoots))
            {
                return null;
            }

            bool hasLiveTarget = _abilityTargetActor != null && !_abilityTargetActor.IsDead;
            if (!hasLiveTarget && _selectedValidShoots.Count > 0)
            {
                return _selectedValidShoots[0];
            }

            if (hasLiveTarget && _selectedValidShoots.Contains(AbilityTarget))
            {
                return AbilityTarget;
            }

            Debug.LogError(
                $"UI State {GetType().Name} has selected ability target {AbilityTarget} " +
                $"which is not present in the list of valid targets.");

            return null;
        }

        /// <summary>
        /// The first SetShootTarget(null) tears down whatever target visuals already exist before
        /// the default target is applied. InitCamera may hand off to the first-person state, and
        /// the rest only runs when a target actor is set.
        /// </summary>
        private void InitAbilityTargetActor()
        {
            TacticalAbilityTarget target = GetDefaultTarget();
            SetShootTarget(null);
            SetShootTarget(target);
            InitCamera(AbilityTarget);

            if (_abilityTargetActor == null)
            {
                return;
            }

            _spottedEnemiesModule.SetSelectedTarget(_abilityTargetActor);
            SimulateDamagePrediction(_shootAbility.Weapon, AbilityTarget.ShootFromPos, AbilityTarget, true);

            // The marker's visual object may not exist yet, and mounted targets get no marker.
            if (_enemySelectedMarker.VisualObject != null && !_abilityTargetActor.IsMounted)
            {
                _enemySelectedMarker.VisualObject.transform.position = _abilityTargetActor.Pos;
            }

            FaceEnemy(AbilityTarget);
        }

        /// <summary>
        /// First-person check first. Otherwise it picks ManualAim with the first-person time scale
        /// when body parts can be aimed at or the target uses the first-person layout, or Aim with
        /// a crosshair and a time scale of 1. The Aim hint is removed before it is issued again.
        /// </summary>
        protected virtual void InitCamera(TacticalAbilityTarget abilityTarget)
        {
            if (ShouldTransitionToFreeCam())
            {
                EnterFpsCamera();
                return;
            }

            if (_freeFirstPersonShootingModule.EnterSholderCamEvent.IsValid())
            {
                _freeFirstPersonShootingModule.EnterSholderCamEvent.Post(_shootOrigin.gameObject);
            }

            TacticalActorBase actor = abilityTarget.Actor;
            CameraDirectorHint hint;
            if (_shootAbility.CanShootOnEnemyBodyParts() ||
                (actor is TacticalActor && ((TacticalActor)actor).TacticalActorDef.UseFirstPersonShootingLayout))
            {
                hint = CameraDirectorHint.ManualAim;
                Context.LevelController.Timing.Scale = Context.LevelController.FirstPersonShootingTimeScale;
            }
            else
            {
                Context.CameraDirector.RemoveHint(CameraDirectorHint.Aim);
                hint = CameraDirectorHint.Aim;
                CreateCrosshair(actor);
                Context.LevelController.Timing.Scale = 1f;
            }

            // The shooting sound event is raised only for the Aim hint, when the previous camera
            // was not first person and the active Cinemachine camera does not belong to a
            // CMClearShotOrbitCamera behavior.
            if (hint == CameraDirectorHint.Aim &&
                !(Context.View.CameraManager.PreviousBehaviour is FirstPersonCamera))
            {
                CinemachineVirtualCameraBase currentCinemachineCamera =
                    Context.CameraDirector.Manager.CinemachineBrain.ActiveVirtualCamera as
                        CinemachineVirtualCameraBase;
                if (!(Context.CameraDirector.Manager.CameraBehaviors.FirstOrDefault(x =>
                          x.VirtualCameraBase == currentCinemachineCamera) is CMClearShotOrbitCamera))
                {
                    SharedTacticalSoundEventsDef soundQueue = SharedData.GetSharedDataFromGame().SharedSoundEvents;
                    SelectedActor.TacActorEventusComponent.RaiseEvent(soundQueue.ShootingEventDef);
                }
            }


            // The camera gets its own new target object whose Equipment falls back to the
            // ability's equipment when the target has none.
            Context.CameraDirector.Hint(hint,
                new TacOrbitCamDirectorParams()
                {
                    Actor = SelectedActor,
                    AbilityTarget = new TacticalAbilityTarget(abilityTarget)
                        { Equipment = abilityTarget.Equipment ?? _ability.Equipment }
                });
        }

        /// <summary>
        /// First person is allowed only when the shoot def permits it and the state is not ground
        /// targeting.
        /// </summary>
        public bool CanEnterFreeCam()
        {
            if (!_shootAbility.ShootAbilityDef.CanUseFirstPersonCam)
            {
                return false;
            }

            if (_groundTargeting)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The order matters. The two blocking checks come first, then the reasons to go first
        /// person: an explicit request, a forced def, a first-person-layout target, an empty target
        /// list, or body-part aiming. With no current target, the default target decides. That call
        /// prunes dead actors from the list as a side effect.
        /// </summary>
        public virtual bool ShouldTransitionToFreeCam()
        {
            if (!CanEnterFreeCam())
            {
                return false;
            }

            if (!_shootAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                return false;
            }

            if (_gotoFPS)
            {
                return true;
            }

            if (_shootAbility != null && _shootAbility.ShootAbilityDef.ForceFirstPersonCam)
            {
                return true;
            }

            if (_abilityTargetActor != null && _abilityTargetActor is TacticalActor &&
                ((TacticalActor)_abilityTargetActor).TacticalActorDef.UseFirstPersonShootingLayout)
            {
                return true;
            }

            if (_selectedValidShoots != null && Global.IsEmpty(_selectedValidShoots))
            {
                return true;
            }

            if (_shootAbility != null && _shootAbility.ShootAbilityDef.CanShootOnEnemyBodyParts)
            {
                return true;
            }

            if (_abilityTargetActor == null)
            {
                TacticalAbilityTarget tacticalAbilityTarget = GetDefaultTarget();
                if (tacticalAbilityTarget == null ||
                    (tacticalAbilityTarget.Actor is TacticalActor && ((TacticalActor)tacticalAbilityTarget.Actor)
                     .TacticalActorDef.UseFirstPersonShootingLayout))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asks the level controller which abilities would return fire on this shot and marks their
        /// owners in the spotted-enemies module. It stops early with no target, no weapon or a null
        /// result.
        /// </summary>
        private void CalculateReturnFirePredictions()
        {
            if (AbilityTarget == null || _shootAbility.Weapon == null)
            {
                return;
            }

            List<ReturnFireAbility> returnFireAbilities = Context.LevelController.GetReturnFireAbilities(_shootAbility.TacticalActor,
                _shootAbility.Weapon.WeaponDef, AbilityTarget);
            if (returnFireAbilities == null)
            {
                return;
            }

            List<TacticalActorBase> returnFireActors =
                returnFireAbilities.Select(ab => ab.TacticalActor).OfType<TacticalActorBase>().ToList();
            _spottedEnemiesModule.SetReturnFirePredictions(returnFireActors);
        }

        /// <summary>
        /// Nothing happens while the ability is disabled. Abilities with more than one target go to
        /// the multi-target first-person state and the rest go to the free camera. This state is
        /// passed along, the shooter is flagged for first person, and the new state replaces this
        /// one on the stack.
        /// </summary>
        private void EnterFpsCamera()
        {
            if (!_ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                return;
            }

            TacticalViewState nextState;
            if (_shootAbility.TargetsCount > 1)
            {
                nextState = new UIStateFirstPersonMultiTargetSelection(_shootAbility, SelectedActor, _abilityTargetActor,
                    _selectedValidShoots, this);
            }
            else
            {
                nextState = new UIStateFreeCam(_ability, SelectedActor, _abilityTargetActor,
                    _selectedValidShoots, this);
            }

            SelectedActor.FPSMode = true;
            SwitchToState(nextState, StateStackAction.ReplaceTop);
        }

        /// <summary>
        /// Suppresses health-bar updates and hides the UI element of every actor that has a view.
        /// RestoreUiIndicators undoes this without the mode guard, so it can run on every exit.
        /// </summary>
        protected void HideUiIndicators()
        {
            if (_groundTargeting || !_shootAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                return;
            }

            foreach (TacticalActorBase tacticalActorBase in Context.Map.GetActors<TacticalActorBase>())
            {
                if (!(tacticalActorBase.TacticalActorViewBase == null))
                {
                    tacticalActorBase.TacticalActorViewBase.SuppressHealthbarUpdates(true);
                    tacticalActorBase.TacticalActorViewBase.UIActorElement.SetHidden(true);
                }
            }
        }

        private void RestoreUiIndicators()
        {
            foreach (TacticalActorBase tacticalActorBase in Context.Map.GetActors<TacticalActorBase>())
            {
                if (!(tacticalActorBase.TacticalActorViewBase == null))
                {
                    tacticalActorBase.TacticalActorViewBase.SuppressHealthbarUpdates(false);
                    tacticalActorBase.TacticalActorViewBase.UIActorElement.SetHighlighted(false);
                    tacticalActorBase.TacticalActorViewBase.UpdateHealthbarPredictions(null);
                }
            }
        }

        /// <summary>
        /// Returns the level's first-person shooting time scale for body-part aiming or
        /// first-person-layout targets, and 1 otherwise, including for a null target.
        /// </summary>
        protected virtual float GetTimescale(TacticalActorBase target)
        {
            float timeScale = 1f;
            bool cannonButt = _shootAbility.ShootAbilityDef.CanShootOnEnemyBodyParts;
            bool firstpersonMode = target != null && target is TacticalActor && ((TacticalActor)target).TacticalActorDef.UseFirstPersonShootingLayout;
            if (cannonButt || firstpersonMode)
            {
                timeScale = Context.LevelController.FirstPersonShootingTimeScale;
            }
            return timeScale;
        }

        protected void EnemySelected(TacticalActorBase target, Button selectedButton)
        {
            TacticalAbilityTarget selectedTarget = _selectedValidShoots?.FirstOrDefault(t => t.Actor == target);
            // With a valid shoot list, selecting the current target again, or an actor that is not
            // a valid shot, does nothing. This avoids rebuilding the camera and crosshair.
            if (_selectedValidShoots != null && (selectedTarget == null || selectedTarget.Actor == _abilityTargetActor))
            {
                return;
            }

            if (_selectedValidShoots != null)
            {
                TacticalAbilityTarget tacticalAbilityTarget =
                    _selectedValidShoots.Find(e => e.Actor == target);
                if (tacticalAbilityTarget == null)
                {
                    Debug.LogError($"Trying to select enemy that is not valid selection: {target}", target);
                }

                // SetShootTarget runs before the first-person check, so the chosen target is
                // already current when the first-person state is built from it.
                SetShootTarget(tacticalAbilityTarget);
                if (ShouldTransitionToFreeCam())
                {
                    EnterFpsCamera();
                    return;
                }
            }

            // Also reached when there is no valid-shot list, in which case OnEnemySelected only
            // chases the camera to the clicked actor.
            OnEnemySelected(target);
            HideUiIndicators();
        }

        /// <summary>
        /// Points the camera at a newly picked actor, using the same ManualAim or Aim choice as
        /// InitCamera. A crosshair is drawn only when the actor is a valid shot. If the ability is
        /// disabled or there is no list, it only chases the camera to the actor.
        /// </summary>
        protected virtual void OnEnemySelected(TacticalActorBase target)
        {
            if (!_ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter) ||
                _selectedValidShoots == null)
            {
                target.TacticalActorViewBase.DoCameraChase(false, false, false, false);
                return;
            }

            CameraDirectorHint hint;
            if (_shootAbility.CanShootOnEnemyBodyParts() ||
                (target is TacticalActor && ((TacticalActor)target).TacticalActorDef.UseFirstPersonShootingLayout))
            {
                hint = CameraDirectorHint.ManualAim;
            }
            else
            {
                Context.CameraDirector.RemoveHint(CameraDirectorHint.Aim);
                hint = CameraDirectorHint.Aim;
                if (_selectedValidShoots.Find(e => e.Actor == target) != null)
                {
                    CreateCrosshair(target);
                }
            }

            Context.CameraDirector.Hint(hint,
                new TacOrbitCamDirectorParams()
                {
                    Actor = SelectedActor,
                    AbilityTarget =
                        new TacticalAbilityTarget(target, AttackType.Regular) { Equipment = _ability.Equipment }
                });
        }

        /// <summary>
        /// Refreshes the cone and the per-target prediction, and does nothing when the def turns
        /// predictions off. Per-frame calls (updateUIElement false) keep resetting the affected
        /// actors until the cached prediction has run the view's simulation limit; then they create
        /// the hit-chance text once and give the prediction to the health bar. Calls from
        /// SetShootTarget always take the reset path.
        /// </summary>
        private void SimulateDamagePrediction(Weapon weapon, Vector3 shooterPosition, TacticalAbilityTarget target, bool updateUIElement)
        {
            if (!_shootAbility.ShootAbilityDef.UpdatePrediction)
            {
                return;
            }

            if (DrawAimingCone && _targetConeSceneViewElement != null)
            {
                // The previous cone's tip is passed back in, or null when there is no cone yet.
                _aimCone = _shootAbility.Weapon.GetConeToTarget(SelectedActor, _shootAbility, AbilityTarget,
                    _aimCone?.Tip);
                _targetConeSceneViewElement.DrawHoverMarker(Context, null, _aimCone);
            }

            if (_shootAbility.Weapon.WeaponDef.CheckTargets(TargetResult.Actor))
            {
                DamagePrediction predictionForTargetActor =
                    Context.LevelController.SituationCache.GetPredictionForTargetActor(weapon,
                        _shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier, shooterPosition, target,
                        _useSimulation);

                if (predictionForTargetActor == null)
                {
                    return;
                }

                // For example, with a limit of 100, a prediction at 40 simulations keeps the
                // frame-by-frame path. At 100 or more the text is created on the first such frame,
                // and later frames skip it because the text already exists.
                if (predictionForTargetActor.Simulations >= Context.View.DamageSimulationsLimit && !updateUIElement)
                {
                    if (_targetChanceToHitText == null)
                    {
                        CreateChanceToHitText(target.Actor, target.DamageReceiver.GetAimPoint(),
                            predictionForTargetActor.HitChancePerBullet);
                        _shootTargetHealthBarModule.HealthBar.DamagePrediction = predictionForTargetActor;
                    }
                    return;
                }

                ClearAffectedActors();
                _affectedActors.Add(target.Actor);
            }
        }

        /// <summary>
        /// Aims at the current target's damage receiver point when there is a target, and at the
        /// actor's own aim point otherwise.
        /// </summary>
        private void CreateCrosshair(TacticalActorBase actor)
        {
            CreateCrosshair(actor, AbilityTarget?.DamageReceiver.GetAimPoint() ?? actor.GetAimPoint());
        }

        /// <summary>
        /// The crosshair is spawned far off-screen and placed by its tracker. It follows the aim
        /// point or, failing that, the actor's transform, and is sized from the cone when one
        /// exists; UpdateState keeps resizing it every frame.
        /// </summary>
        private void CreateCrosshair(TacticalActorBase actor, Transform aimPoint)
        {
            _targetCrosshair = UnityEngine.Object.Instantiate(Context.View.UICommonDef.TargetCrosshairPrefab,
                Vector3.one * -1000, Context.View.UICommonDef.TargetCrosshairPrefab.transform.rotation);
            UIObjectTrackersController trackersController = Context.LevelController.GetComponent<UIObjectTrackersController>();
            UIObjectTracker crosshairTracker = _targetCrosshair.GetComponent<UIObjectTracker>();
            trackersController.AddTracker(crosshairTracker);
            if (aimPoint == null)
            {
                aimPoint = actor.transform;
            }

            crosshairTracker.ObjectToTrack = aimPoint.gameObject;
            if (_aimCone != null)
            {
                UICrosshairResizer crosshairResizer = _targetCrosshair.GetComponent<UICrosshairResizer>();
                crosshairResizer?.UpdateCrosshairSize(_aimCone.Value, Context.CameraDirector.Camera);
            }
        }

        /// <summary>
        /// Also drops the cone, so a later crosshair needs SetShootTarget to compute a new one
        /// first.
        /// </summary>
        private void DestroyCrosshair()
        {
            Context.LevelController.GetComponent<UIObjectTrackersController>()
                .DestroyTracker(_targetCrosshair.GetComponent<UIObjectTracker>());
            _aimCone = null;
        }

        /// <summary>
        /// Does nothing when no prefab is configured. The chance is shown rounded to the nearest
        /// 5%: 0.63 gives 12.6, which rounds to 13 and shows 65%. Mathf.RoundToInt sends an exact
        /// half to the even number, so 0.625 gives 12.5, which rounds to 12 and shows 60%.
        /// </summary>
        private void CreateChanceToHitText(TacticalActorBase actor, Transform aimPoint, float chanceToHit)
        {
            if (Context.View.UICommonDef.TargetChanceToHitTextPrefab == null)
            {
                return;
            }

            _targetChanceToHitText = UnityEngine.Object.Instantiate(Context.View.UICommonDef.TargetChanceToHitTextPrefab,
                Vector3.one * -1000, Context.View.UICommonDef.TargetChanceToHitTextPrefab.transform.rotation);
            UIObjectTrackersController trackersController = Context.LevelController.GetComponent<UIObjectTrackersController>();
            UIObjectTracker textTracker = _targetChanceToHitText.GetComponent<UIObjectTracker>();
            trackersController.AddTracker(textTracker);
            int roundedChanceToHit = Mathf.RoundToInt(chanceToHit * 100 / 5) * 5;
            _targetChanceToHitText.GetComponentInChildren<Text>().text = $"{roundedChanceToHit}%";
            if (aimPoint == null)
            {
                aimPoint = actor.transform;
            }

            textTracker.ObjectToTrack = aimPoint.gameObject;
        }

        private void DestroyChanceToHitText()
        {
            Context.LevelController.GetComponent<UIObjectTrackersController>()
                .DestroyTracker(_targetChanceToHitText.GetComponent<UIObjectTracker>());
        }

        /// <summary>
        /// Changes the view's selected actor and then clears the state stack down to character
        /// selection, which exits this state.
        /// </summary>
        private void OnSquadMemberSwitched(TacticalActor actor)
        {
            SelectedActor = actor;
            SwitchToCharacterSelectedState();
        }

        /// <summary>
        /// The switch happens through the helpers; the method returns null in both directions.
        /// </summary>
        private TacticalActor SelectConsequentCharacter(bool forwardDirection)
        {
            if (forwardDirection)
            {
                SelectNextCharacter();
            }
            else
            {
                SelectPrevCharacter();
            }

            return null;
        }

        private void OnSwitchCharacterHotkeyClickHandler()
        {
            SelectNextCharacter();
        }

        private void SelectNextCharacter()
        {
            IList<TacticalActor> selectableActors = Context.View.GetSelectableActors().ToList();

            if (!selectableActors.Any())
            {
                return;
            }

            // Wraps forward: with 3 actors, index 2 goes to 0. If the selected actor is not in the
            // list, IndexOf gives -1, so the first actor is chosen.
            int index = selectableActors.IndexOf(Context.View.SelectedActor);
            index = (index + 1) % selectableActors.Count;
            TacticalActor actor = selectableActors[index];
            OnSquadMemberSwitched(actor);

            _squadManagementModule.PlaySwitchSound();
        }

        private void SelectPrevCharacter()
        {
            IList<TacticalActor> selectableActors = Context.View.GetSelectableActors().ToList();

            if (!selectableActors.Any())
            {
                return;
            }

            int index = selectableActors.IndexOf(Context.View.SelectedActor);
            // Wraps backward: index 0 goes to the last actor. A missing selection (-1) also picks
            // the last actor.
            index = index > 0 ? index - 1 : selectableActors.Count - 1;
            TacticalActor actor = selectableActors[index];
            OnSquadMemberSwitched(actor);

            _squadManagementModule.PlaySwitchSound();
        }

        private void OnEquipmentSelected(Equipment equipment, bool incrementWeaponWheel)
        {
            SelectedActor.Equipments.SetSelectedEquipment(equipment);
            DetermineActionAfterWeaponSwitch();
        }

        private void OnEquipmentSwitched()
        {
            // Moves one step from the selected equipment with IncRotate, bounded by the equipment
            // count, and then reacts to the new weapon.
            int index = SelectedActor.Equipments.Equipments.IndexOf(SelectedActor.Equipments.SelectedEquipment);
            index = index.IncRotate(SelectedActor.Equipments.Equipments.Count);
            SelectedActor.Equipments.SetSelectedEquipment(SelectedActor.Equipments.Equipments[index]);
            DetermineActionAfterWeaponSwitch();
        }

        /// <summary>
        /// Rebuilds the state for the newly selected weapon. In first person it pops the state and
        /// pushes a new shoot state one frame later. Otherwise it replaces this state, keeping the
        /// current target only if the new ability can still hit it. No weapon or no default shoot
        /// ability leads back to character selection.
        /// </summary>
        private void DetermineActionAfterWeaponSwitch()
        {
            if (SelectedActor.Equipments.SelectedWeapon != null)
            {
                ShootAbility shootAbility = SelectedActor.Equipments.SelectedWeapon.DefaultShootAbility;
                if (shootAbility != null)
                {
                    if (SelectedActor.FPSMode)
                    {
                        SwitchToPreviousState();
                        Context.LevelController.GameTiming.Start(SwitchWeaponUIState());
                    }
                    else
                    {
                        // Ground-targeting weapons get a null target list, which the new state
                        // treats as ground aiming.
                        List<TacticalAbilityTarget> targets = IsTargetingGround(shootAbility) ? null : shootAbility.GetTargets().ToList();
                        TacticalActorBase selectedTarget = AbilityTarget?.Actor;
                        if (selectedTarget != null)
                        {
                            if (targets == null || !targets.Any(t => t.Actor == selectedTarget))
                            {
                                selectedTarget = null;
                            }
                        }

                        SwitchToState(new UIStateShoot(shootAbility, _shootOrigin, selectedTarget, targets, false),
                            StateStackAction.ReplaceTop);
                    }

                    return;
                }
            }

            SwitchToCharacterSelectedState();
        }

        /// <summary>
        /// Waits one frame after the pop, then reads the selected weapon again and pushes a shoot
        /// state with no preselected target.
        /// </summary>
        private IEnumerator<NextUpdate> SwitchWeaponUIState()
        {
            yield return NextUpdate.NextFrame;
            ShootAbility shootAbility = SelectedActor.Equipments.SelectedWeapon.DefaultShootAbility;
            List<TacticalAbilityTarget> targets = IsTargetingGround(shootAbility) ? null : shootAbility.GetTargets().ToList();
            SwitchToState(new UIStateShoot(shootAbility, _shootOrigin, targets), StateStackAction.PushOnTop);
        }


        private void OnNavigationButtonPress(NavigationButtons button)
        {
            switch (button)
            {
                case NavigationButtons.EndTurn:
                    EndTurn();
                    break;
                case NavigationButtons.ShowOptions:
                    ShowOptions();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only cycles when there are at least two valid shots. It starts from the target
        /// highlighted in the spotted-enemies module and goes through EnemySelected, so the same
        /// checks and first-person handoff apply.
        /// </summary>
        private void CycleThroughEnemies(bool sequent)
        {
            if (_selectedValidShoots != null && _selectedValidShoots.Count > 1)
            {
                List<TacticalActorBase> targetActors = _selectedValidShoots.Select(a => a.Actor).ToList();
                int index = targetActors.IndexOf(_spottedEnemiesModule.SelectedTarget);
                index = sequent ? index.IncRotate(_selectedValidShoots.Count) : index.DecRotate(_selectedValidShoots.Count);
                TacticalActorBase tacticalActorBase = _selectedValidShoots[index].Actor;
                if (tacticalActorBase != null)
                {
                    EnemySelected(tacticalActorBase, null);
                }
            }
        }

        /// <summary>
        /// A click only fires abilities whose targets are actor-and-position. Clicks over the GUI
        /// or with no real hit point under the cursor are ignored, and the forced selection target,
        /// when set, must accept the snapped position.
        /// </summary>
        protected override void OnSelect()
        {
            if (CursorOverGui)
            {
                return;
            }

            if (Utl.IsNaN(_hoverSelection.RawHit.point))
            {
                return;
            }

            if (AbilityTarget != null
                && _ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter)
                && _ability.TargetsTargetData.TargetResult == TargetResult.ActorAndPosition)
            {
                if (ForcedSelectionTarget == null || ForcedSelectionTarget.CheckSelectionTarget(TacticalMap.SnapXZToGrid(AbilityTarget.PositionToApply)))
                {
                    ActivateAbility(_ability, AbilityTarget, StateStackAction.ClearStackAndPush);
                }
            }
        }

        /// <summary>
        /// Returns false on every path. A change of input type refreshes the hints of every module
        /// that shows them.
        /// </summary>
        protected override bool OnInputEvent(InputEvent ev)
        {
            if (ev.Type == InputEventType.InputTypeChanged)
            {
                Debug.Log("InputChanged: " + ev.InputType);
                _inputTypeModule.SetInputType(Context.View, ev.InputType);
                _abilitiesModule.SwitchModuleInterface(ev.InputType);
                _abilitiesModule.ShowGamepadHints(ev.InputType == InputType.Joystick);
                _weaponSelectionModule.SwitchInputHints(ev.InputType);
            }

            // Stick movement, or scrolling zoom in (positive axis value), goes to first person,
            // but only while the camera director is idle and free camera is allowed.
            if (ev.Type == InputEventType.AxisUpdate && ev.AxisValue != 0F && !Context.CameraDirector.Busy && CanEnterFreeCam())
            {
                if (ev.Name == "Joystick Cursor Vertical" ||
                    ev.Name == "Joystick Cursor Horizontal" ||
                    ev.Name == "Joystick Scroll Horizontal" ||
                    ev.Name == "Joystick Scroll Vertical" ||
                    (ev.Name == "Scroll Zoom" && ev.AxisValue > 0F))
                {
                    EnterFpsCamera();
                    return false;
                }
            }
            else if (ev.Type == InputEventType.Pressed)
            {
                if (ev.Name == "ActivateAbility")
                {
                    // "ActivateAbility" checks the ability first; "SelectAbility" does not, but
                    // ConfirmShoot returns early for a disabled ability anyway.
                    if (_ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
                    {
                        OnAbilityButtonClicked();
                    }
                }
                else if (ev.Name == "SelectAbility")
                {
                    OnAbilityButtonClicked();
                }
                else if (ev.Name == "PrevAbility")
                {
                    _abilitiesModule.CyclePrevAbility();
                }
                else if (ev.Name == "NextAbility")
                {
                    _abilitiesModule.CycleNextAbility();
                }
                else if (ev.Name == "PrevTarget")
                {
                    CycleThroughEnemies(false);
                }
                else if (ev.Name == "NextTarget")
                {
                    CycleThroughEnemies(true);
                }
                else if (ev.Name == "Hide UI Hotkey")
                {
                    TacticalUIOverlayController.ToggleUI();
                }
                else if (ev.Name == "SetOverwatchAbility")
                {
                    OverwatchAbility ability = Context.View.SelectedActor.GetAbility<OverwatchAbility>();
                    if (ability != null && ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
                    {
                        UIStateOverwatchAbilitySelected nextState = new UIStateOverwatchAbilitySelected(ability);
                        SwitchToState(nextState, StateStackAction.ClearStackAndPush);
                    }
                }
                else if (ev.Name == "SetInventoryAbility")
                {
                    InventoryAbility ability = Context.View.SelectedActor.GetAbility<InventoryAbility>();
                    if (ability != null && ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
                    {
                        // Clears back to character selection first, then activates the inventory
                        // ability with no target.
                        SwitchToCharacterSelectedState();
                        ActivateAbility(ability, null, StateStackAction.ClearStackAndPush);
                    }
                }
                else if (ev.Name == "CycleWeapons")
                {
                    OnEquipmentSwitched();
                }
                else if (ev.Name.Contains("NumKey") && ev.InputType == InputType.KeyboardMouse)
                {
                    // The last character of the event name is read as the weapon slot, so
                    // "NumKey3" selects index 2. A zero is ignored, and a non-digit last character
                    // fails to parse and does nothing.
                    int keyPressed = -1;
                    if (int.TryParse(ev.Name.Last().ToString(), out keyPressed))
                    {
                        if (keyPressed <= 0)
                        {
                            return false;
                        }

                        _weaponSelectionModule.SetWeaponByIndex(Context.View.SelectedActor.Equipments, keyPressed - 1);
                    }
                }
                else if (ev.Name == "Select")
                {
                    _mouseButtonDown = true;
                }
                else if (ev.Name == "Discrete Zoom In" && CanEnterFreeCam())
                {
                    EnterFpsCamera();
                    return false;
                }
            }
            else if (ev.Type == InputEventType.Released && ev.Name == "Select")
            {
                _mouseButtonDown = false;
            }

            return false;
        }

        /// <summary>
        /// Per-frame work. The crosshair is resized before the GUI check so it keeps its size while
        /// the cursor is over the GUI. In actor mode a target that stops being revealed is dropped
        /// from the list; the state is then rebuilt for the rest, or the player goes back when none
        /// are left.
        /// </summary>
        protected override void UpdateState()
        {
            if (_gotoFPS)
            {
                return;
            }

            if (_targetCrosshair != null && _aimCone != null)
            {
                UICrosshairResizer crosshairResizer = _targetCrosshair.GetComponent<UICrosshairResizer>();
                crosshairResizer?.UpdateCrosshairSize(_aimCone.Value, Context.CameraDirector.Camera);
            }

            if (CursorOverGui)
            {
                return;
            }

            if (_groundTargeting)
            {
                UpdateGroundTargetState();
            }
            else if (_shootAbilityEnabled && AbilityTarget != null)
            {
                if (_abilityTargetActor.IsRevealedToViewer)
                {
                    SimulateDamagePrediction(_shootAbility.Weapon, _shootOrigin.Pos, AbilityTarget, false);
                }
                else
                {
                    _selectedValidShoots.Remove(AbilityTarget);
                    if (_selectedValidShoots.Count > 0)
                    {
                        // The dropped actor is no longer revealed, so the follow-up state is built
                        // without a preselected target.
                        SwitchToFollowupShootState(_abilityTargetActor, _shootAbility);
                    }
                    else
                    {
                        SelectedActor.DangerouslySetAnimatorStateToNullNavParams();
                        SwitchToPreviousState();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the cursor in ground mode. It returns when there is no valid point or the point
        /// is within 0.01 of the current one, which avoids rebuilding on small cursor jitter. The
        /// weapon adjusts the target; if it rejects it, AbilityTarget becomes null, which blocks
        /// confirming, and the hover marker falls back to the raw point and the shooter's position.
        /// </summary>
        private void UpdateGroundTargetState()
        {
            _hoverSelection = Context.View.SelectAtCursor();
            Vector3 targetPosition = GetCursorTargetPosition(_ability, _hoverSelection);
            if (Utl.IsNaN(targetPosition)
                || (AbilityTarget != null
                    && Utl.Equals(targetPosition, AbilityTarget.PositionToApply, 0.01f)))
            {
                return;
            }

            TacticalAbilityTarget target = (_hoverSelection.Actor != null)
                ? new TacticalAbilityTarget(_hoverSelection.Actor, targetPosition, AttackType.Regular)
                : new TacticalAbilityTarget(targetPosition);
            target.AttackType = _shootAbility.AttackType;

            TacticalAbilityTarget adjustedTarget = _shootAbility.Weapon.GetShootTarget(target,
                null, null);

            Vector3 shootFromPos = _ability.TacticalActor.Pos;
            if (adjustedTarget != null)
            {
                targetPosition = adjustedTarget.PositionToApply;
                shootFromPos = adjustedTarget.ShootFromPos;
            }

            AbilityTarget = adjustedTarget;

            _ability.SceneViewElement.DrawHoverMarker(Context, targetPosition,
                _ability.TacticalActor.TacticalPerception.GetShotOrigin(
                    _ability.TacticalActor.Equipments.SelectedWeapon, shootFromPos, target), AbilityTarget);

            UpdateAffectedTargets();
        }

        private void EndTurn()
        {
            Context.View.ViewerFaction.RequestEndTurn();
        }

        private void ShowOptions()
        {
            SwitchToState(new UIStateTacticalOptions(), StateStackAction.PushOnTop);
        }

        private void SwitchToCharacterSelectedState()
        {
            UIStateCharacterSelected nextState = new UIStateCharacterSelected(false, true);
            SwitchToState(nextState, StateStackAction.ClearStackAndPush);
        }

        /// <summary>
        /// Undoes InitState and SetShootTarget. Facing and the Aim hint are reset only when no
        /// ability was activated, and the shoulder-camera exit event is skipped for the free-camera
        /// subclass. SetShootTarget(null) clears the target visuals before the markers and affected
        /// actors are cleared, and the time scale returns to 1.
        /// </summary>
        protected override void ExitState()
        {
            TacticalUIOverlayController.SetGradientAnimation(0);

            _targetableLocker.Dispose();

            RestoreUiIndicators();

            _abilityConfirmationButtonModule.OnAbilityConfirmed -= OnAbilityButtonClicked;
            _abilityConfirmationButtonModule.OnAlternateAbility -= OnFPSButtonClicked;
            _abilitiesModule.OnAbilitySelected -= AbilitySelected;
            _weaponSelectionModule.OnEquipmentSwitched -= OnEquipmentSwitched;
            _weaponSelectionModule.OnEquipmentSelected -= OnEquipmentSelected;
            _abilitiesModule.SelectedAbility = null;

            if (!_abilityActivated)
            {
                FaceEnemy(null);
            }

            if (!(this is UIStateFreeCam) && !_abilityActivated)
            {
                Context.CameraDirector.RemoveHint(CameraDirectorHint.Aim);
                if (_freeFirstPersonShootingModule.ExitSholderCamEvent.IsValid())
                {
                    _freeFirstPersonShootingModule.ExitSholderCamEvent.Post(_shootOrigin.gameObject);
                }
            }

            SetShootTarget(null);
            _spottedEnemiesModule.OnSpottedTargetSelected -= EnemySelected;

            _squadManagementModule.OnSquadMemberSwitched -= OnSquadMemberSwitched;
            _squadManagementModule.OnSelectConsequentCharacterEvent -= SelectConsequentCharacter;
            _squadManagementModule.OnSwitchCharacterHotkeyClick -= OnSwitchCharacterHotkeyClickHandler;

            Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.HoverSelection);
            Context.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Team);

            ClearAffectedActors();

            if (_targetCrosshair != null)
            {
                DestroyCrosshair();
            }

            if (_targetChanceToHitText != null)
            {
                DestroyChanceToHitText();
            }

            _shootingHintsModule.ShowBasicHints(false);
            Context.LevelController.Timing.Scale = 1f;
            _ability.SceneViewElement.StopDrawing();
            _mouseButtonDown = false;
        }

        /// <summary>
        /// In ground mode it fires at the cursor target under the same checks as OnSelect. In actor
        /// mode it fires at the list entry for the actor highlighted in the spotted-enemies module,
        /// and throws when none is highlighted or that actor is not in the list.
        /// </summary>
        protected virtual void ConfirmShoot()
        {
            if (!_ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                return;
            }

            if (_groundTargeting)
            {
                if (AbilityTarget != null &&
                    _ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter) &&
                    _ability.TargetsTargetData.TargetResult == TargetResult.ActorAndPosition && 
                    (ForcedSelectionTarget == null || ForcedSelectionTarget.CheckSelectionTarget(TacticalMap.SnapXZToGrid(AbilityTarget.PositionToApply))))
                {
                    ActivateAbility(_ability, AbilityTarget, StateStackAction.ClearStackAndPush);
                }
            }
            else
            {
                if (_spottedEnemiesModule.SelectedTarget == null)
                {
                    throw new Exception("Trying to shoot non-selected enemy.");
                }

                TacticalAbilityTarget target = _selectedValidShoots.First(e => e.Actor == _spottedEnemiesModule.SelectedTarget);
                Context.LevelController.Timing.Scale = 1f;
                TacticalActorBase shotActor = _abilityTargetActor;
                // AbilityTarget is reset by ExitState through SetShootTarget(null), so the shot
                // actor is captured in a local for the finished-execution handler.
                ActivateAbility(_ability, target, StateStackAction.ReplaceTop, (ability) =>
                    ShootAbilityFinishedExecutionHandler(ability, shotActor, false));
            }
        }

        /// <summary>
        /// Decides whether to offer a follow-up shot. It returns false, after removing the aim
        /// camera, for reaction actions, non-shoot or actorless abilities, fumbled shots or a dead
        /// shooter. A "repeat" trait swaps in the follow-up ability from the def. A disabled result
        /// also returns false. Otherwise it builds the follow-up state and refreshes the action
        /// bar.
        /// </summary>
        protected bool ShootAbilityFinishedExecutionHandler(TacticalAbility ability, TacticalActorBase target, bool popLastState)
        {
            bool isReactionAction = SelectedActor != null && SelectedActor.AbilityTraits.Contains("reaction");

            ShootAbility shootAbility = ability as ShootAbility;
            if (isReactionAction
                || shootAbility == null
                || shootAbility.Actor == null
                || shootAbility.FumbledAction
                || SelectedActor.IsDead)
            {
                // The free-camera subclass keeps its own camera, so only the other states remove
                // the Aim hint and post the shoulder-camera exit event.
                if (!(this is UIStateFreeCam))
                {
                    Context.CameraDirector.RemoveHint(CameraDirectorHint.Aim);
                    if (_freeFirstPersonShootingModule.ExitSholderCamEvent.IsValid())
                    {
                        _freeFirstPersonShootingModule.ExitSholderCamEvent.Post(_shootOrigin.gameObject);
                    }
                }

                return false;
            }

            if (shootAbility.ShootAbilityDef.OverrideEquipmentTrait == "repeat")
            {
                ShootAbility tacticalAbility =
                    shootAbility.TacticalActor.GetAbilityWithDef<ShootAbility>(shootAbility.ShootAbilityDef
                        .AddFollowupAbilityStatusDef.AbilityDef);
                if (tacticalAbility != null)
                {
                    shootAbility = tacticalAbility;
                }
            }

            if (shootAbility == null || shootAbility.GetDisabledState() != AbilityDisabledState.NotDisabled)
            {
                if (!(this is UIStateFreeCam))
                {
                    Context.CameraDirector.RemoveHint(CameraDirectorHint.Aim);
                }

                // If the target has gone out of view, the shooter's animator navigation parameters
                // are reset before giving up.
                if (target != null && !target.IsRevealedToViewer)
                {
                    SelectedActor.DangerouslySetAnimatorStateToNullNavParams();
                }

                return false;
            }

            if (popLastState)
            {
                SwitchToPreviousState();
            }

            // A target that is not in the list is dropped, so the follow-up state starts with no
            // preselection.
            if (_selectedValidShoots.All(t => t.Actor != target))
            {
                target = null;
            }

            SwitchToFollowupShootState(target, shootAbility);

            if (SelectedActor != null)
            {
                _actionBarModule.SetActionBar(SelectedActor);
            }

            if (_shootAbility != null)
            {
                _actionBarModule.SetPredictions(_shootAbility.PredictionActionPointCost);
            }

            return true;
        }

        /// <summary>
        /// Keeps only enemy targets. The follow-up state gets no preselected target when the old
        /// one is null, dead, no longer revealed or friendly; otherwise it starts on the same
        /// actor.
        /// </summary>
        private void SwitchToFollowupShootState(TacticalActorBase target, ShootAbility shootAbility)
        {
            _selectedValidShoots = _selectedValidShoots.Where(IsEnemyTarget).ToList();
            UIStateShoot nextState;
            if (target == null || target.IsDead
                               || !target.IsRevealedToViewer
                               || target.RelationTo(SelectedActor)
                                   .HasFlag(FactionRelation.Friend))
            {
                nextState = new UIStateShoot(shootAbility, SelectedActor, _selectedValidShoots);
            }
            else
            {
                nextState = new UIStateShoot(shootAbility, SelectedActor, target,
                    _selectedValidShoots, false);
            }

            SwitchToState(nextState, StateStackAction.ReplaceTop);
        }

        /// <summary>
        /// The flag tells ExitState that the ability now owns the shooter's facing and the aim
        /// camera.
        /// </summary>
        protected override void ActivateAbility(TacticalAbility ability, TacticalAbilityTarget target,
            StateStackAction stateStackAction = StateStackAction.ClearStackAndPush, Func<TacticalAbility, bool> onAbilityFinishedExecutionHandler = null)
        {
            _abilityActivated = true;
            base.ActivateAbility(ability, target, stateStackAction, onAbilityFinishedExecutionHandler);
        }

        /// <summary>
        /// Reacts to a pick on the ability bar. A disabled ability goes to the generic selection
        /// state, the same ability fires, and another shoot ability rebuilds this state with the
        /// same target actor and list; the constructor re-stamps the list with the new attack type.
        /// Inventory and overwatch abilities get their own states.
        /// </summary>
        protected void AbilitySelected(TacticalAbility ability)
        {
            if (!ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                UIStateAbilitySelected nextState = new UIStateAbilitySelected(ability, null);
                SwitchToState(nextState, StateStackAction.ReplaceTop);
                return;
            }

            if (ability == _ability)
            {
                ConfirmShoot();
            }
            else if (ability is ShootAbility)
            {
                UIStateShoot nextState =
                    new UIStateShoot(ability, _shootOrigin, _abilityTargetActor,
                        _selectedValidShoots, false);
                SwitchToState(nextState, StateStackAction.ReplaceTop);
            }
            else if (ability is InventoryAbility)
            {
                Context.View.ToInventoryViewState();
            }
            else if (ability is OverwatchAbility)
            {
                UIStateOverwatchAbilitySelected nextState =
                    new UIStateOverwatchAbilitySelected((OverwatchAbility)ability);
                SwitchToState(nextState, StateStackAction.ReplaceTop);
            }
            else
            {
                UIStateAbilitySelected nextState = new UIStateAbilitySelected(ability, null);
                SwitchToState(nextState, StateStackAction.ReplaceTop);
            }
        }

        protected virtual void OnAbilityButtonClicked()
        {
            ConfirmShoot();
        }

        protected virtual void OnFPSButtonClicked()
        {
            EnterFpsCamera();
        }

        /// <summary>
        /// Ground-mode preview of everyone the shot would hit. The old previews are cleared first.
        /// Then each live affected actor gets its health-bar prediction and, in ground mode, a
        /// highlight, and is recorded so ClearAffectedActors can undo it.
        /// </summary>
        private void UpdateAffectedTargets()
        {
            ClearAffectedActors();
            if (AbilityTarget == null)
            {
                return;
            }

            if (!_ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
            {
                return;
            }

            if (!_shootAbility.ShootAbilityDef.UpdatePrediction)
            {
                return;
            }

            Weapon weapon = _shootAbility.Weapon;
            Context.LevelController.SituationCache.GetPredictionForAffectedActors(out List<DamagePrediction> affectedPredictions,
                weapon,
                _shootAbility.ShootAbilityDef.ProjectileSpreadMultiplier, _shootOrigin.Pos, AbilityTarget, true, 1);
            foreach (DamagePrediction damagePrediction in affectedPredictions)
            {
                TacticalActorBase tacticalActorBase = damagePrediction.TacticalActorBase;
                if (!tacticalActorBase.IsDead)
                {
                    if (_groundTargeting && tacticalActorBase is IHighlightable)
                    {
                        ((IHighlightable)tacticalActorBase).Highlight(true, false, true);
                    }

                    tacticalActorBase.TacticalActorViewBase.UpdateHealthbarPredictions(damagePrediction);
                    _affectedActors.Add(tacticalActorBase);
                }
            }
        }

        /// <summary>
        /// Removes the highlights and health-bar predictions set by UpdateAffectedTargets and then
        /// empties the list.
        /// </summary>
        private void ClearAffectedActors()
        {
            if (!_shootAbility.ShootAbilityDef.UpdatePrediction)
            {
                return;
            }

            foreach (TacticalActorBase tacticalActorBase in _affectedActors)
            {
                if (_groundTargeting && tacticalActorBase is IHighlightable)
                {
                    ((IHighlightable)tacticalActorBase).Highlight(false, false, false);
                }

                tacticalActorBase.TacticalActorViewBase.UpdateHealthbarPredictions(null);
            }

            _affectedActors.Clear();
        }

        /// <summary>
        /// With a target, the shooter takes the best pose for facing it with the selected weapon;
        /// with null it takes the best idle cover pose at its position. Nothing happens without a
        /// selected actor.
        /// </summary>
        private void FaceEnemy(TacticalAbilityTarget target)
        {
            if (SelectedActor == null)
            {
                return;
            }

            CoverPose coverPose =
                target != null
                    ? SelectedActor.TacticalPerception.GetBestFaceActorPoseAt(SelectedActor.Pos, target,
                        SelectedActor.Equipments.SelectedWeapon)
                    : SelectedActor.TacticalPerception.GetBestIdleCoverPoseAt(SelectedActor.Pos, true);
            SelectedActor.IdleAbility.ForceRefresh(coverPose);
        }
    }
}
