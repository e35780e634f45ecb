/*
 * Defines the shared base for tactical abilities. It decides whether an ability is shown and
 * usable, lists its candidate targets, charges its costs and runs its activation as an action on
 * the actor's ActorActions channel. GetDisabledState runs an ordered chain of checks. GetTargets
 * picks one of the target generators based on the target data's TargetResult, and most of those
 * generators share TargetFilterPredicate. Activate records the target, selects equipment, counts
 * the use, applies traits and costs, hints the camera and rolls for a fumble. Subclasses then
 * start a coroutine through PlayAction or EnqueueAction. StartPlayingAction and ClearPlayingAction
 * bracket that coroutine: they track _playingAction, raise events, flush damage reports and pulse
 * the Monitor that Execute and ExecuteAndWait wait on.
 */
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Eventus;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Animations;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Eventus;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Per-turn state is kept through StartTurn, which resets UsesThisTurn. Interpolation lookups
    /// go through GetValue, which falls back to the default value lookup.
    /// </summary>
    public abstract class TacticalAbility : Ability, ITurnBased, IInterpolatableObject
    {
        /// <summary>
        /// Created on first read of the SceneViewElement property, not at construction.
        /// </summary>
        private SceneViewElement _sceneViewElement;

        /// <summary>
        /// When set, this wins over the source and the selected equipment in Equipment and in
        /// GetDisabledStateDefaults. Activate of an ability with OverrideEquipmentTrait assigns it,
        /// and ClearAbilityOverrideEquipment resets it.
        /// </summary>
        public Equipment OverrideEquipment;

        /// <summary>
        /// Action started by PlayAction or PlayFumbleAction. IsExecuting reads its state, and
        /// ClearPlayingAction sets it back to null when the action ends.
        /// </summary>
        protected PlayingAction _playingAction;

        /// <summary>
        /// Action queued by EnqueueAction to run after the current one. It is non-null until
        /// ClearPlayingAction handles that same action.
        /// </summary>
        protected PlayingAction _nextAction;

        /// <summary>
        /// Created on demand by Monitor. ClearPlayingAction pulses it so that coroutines waiting in
        /// Execute or ExecuteAndWait resume.
        /// </summary>
        protected IUpdateableMonitor _monitor;

        /// <summary>
        /// Reused by the edge-peek checks in TargetFilterPredicate through GetFloorCast.
        /// </summary>
        private PhysicsCast _floorCast;

        public TacticalAbilityDef TacticalAbilityDef { get => this.Def<TacticalAbilityDef>(); }

        public TacticalActorBase TacticalActorBase { get => (TacticalActorBase)Actor; }

        /// <summary>
        /// This is a direct cast, so it throws for an actor that is only a TacticalActorBase.
        /// Members that can run on such actors test IsTacticalActor first.
        /// </summary>
        public TacticalActor TacticalActor { get => (TacticalActor)Actor; }

        public Timing Timing { get => Actor.Timing; }

        public ActionComponent ActionComponent { get => TacticalActorBase.ActionComponent; }

        public AnimEventReceiver AnimEvents { get => TacticalActor.AnimEvents; }

        public Animator Animator { get => TacticalActor.Animator; }

        public DefRepository Repo { get => Actor.Repo; }

        /// <summary>
        /// Returns -1 when the def has no view element, and ShouldDisplay treats a negative
        /// priority as hidden.
        /// </summary>
        public virtual int DisplayPriority { get => TacticalAbilityDef.ViewElementDef?.DisplayPriority ?? -1; }

        /// <summary>
        /// Returns null when there is no view element. IsTopAbilitiyInDisplayCategory treats a null
        /// or empty category as having no competitors.
        /// </summary>
        public string DisplayCategory { get => TacticalAbilityDef.ViewElementDef?.Category.LocalizationKey; }

        public int ContributionPointsOnUse { get => TacticalAbilityDef.ContributionPointsOnUse; }

        public bool ShouldDisplayOnEquipmentMismatch { get => TacticalAbilityDef.ViewElementDef.DisplayWithEquipmentMismatch; }

        public bool ShouldDisplayOnActorTraitMismatch { get => TacticalAbilityDef.ViewElementDef.DisplayWithTraitMismatch; }

        public bool ShouldDisplayOnRequiredAbilitiesMissing { get => TacticalAbilityDef.ViewElementDef.DisplayWithRequiredAbilitiesMissing; }

        /// <summary>
        /// Every gate must pass. Each Display* flag lets the ability stay visible even though its
        /// matching requirement fails. Example: an ability with priority 0 and unmet trait
        /// requirements still shows if DisplayWithTraitMismatch is set. It then shows only if it is
        /// the top entry in its display category.
        /// </summary>
        public virtual bool ShouldDisplay { 
            get { 
                if (DisplayPriority >= 0
                   && (ShouldDisplayOnEquipmentMismatch || EquipmentTagsSatisfied)
                   && (ShouldDisplayOnActorTraitMismatch || ActorTraitsSatisfied)
                   && (TacticalAbilityDef.UsableOnNonProficientEquipment || ActorProficiencySatisfied) 
                   && (ShouldDisplayOnRequiredAbilitiesMissing || RequiredAbilitiesSatisfied()))
                 { return IsTopAbilitiyInDisplayCategory(); }
                return false;
            }
        }

        public bool IsTacticalActor { get => Actor is TacticalActor; }

        public virtual bool SimulatesDamage { get => false; }

        public virtual bool MultipleTargetSimulation { get => false; }

        /// <summary>
        /// Uses the def's scene view element template through the repository when there is one,
        /// otherwise a plain instance. Either way the element is bound back to this ability.
        /// </summary>
        private void InitSceneViewElement()
        {
            if (null != TacticalAbilityDef && null != TacticalAbilityDef.SceneViewElementDef)
            {
                _sceneViewElement = Repo.Instantiate<SceneViewElement>(TacticalAbilityDef.SceneViewElementDef);
            }
            else
            {
                _sceneViewElement = new SceneViewElement();
            }
            _sceneViewElement.SetAbility(this);
        }

        /// <summary>
        /// Looks at the actor's abilities that have the same non-empty category and a non-negative
        /// priority, sorts them by ascending priority, and compares the first one's def to ours.
        /// Example: with priorities 2 and 5 in one category, only the ability with priority 2 gets
        /// true. OrderBy is stable, so on a tie the first in GetAbilities order wins. The match is
        /// by def, so two instances of the same def both pass.
        /// </summary>
        private bool IsTopAbilitiyInDisplayCategory()
        {
            if (Global.IsNullOrEmpty(DisplayCategory)) { return true; }
            return TacticalActorBase.GetAbilities<TacticalAbility>()
                .Where(a => !Global.IsNullOrEmpty(a.DisplayCategory) && a.DisplayCategory == DisplayCategory && a.DisplayPriority >= 0)
                .OrderBy(a => a.DisplayPriority)
                .Select(a => a.TacticalAbilityDef)
                .FirstOrDefault() == TacticalAbilityDef;
        }

        /// <summary>
        /// Subclasses can pick the event from the activation parameter. StartPlayingAction raises
        /// whatever this returns, and a null result raises nothing.
        /// </summary>
        public virtual TacticalEventDef GetEventOnActivate(object parameter)
        {
            return TacticalAbilityDef.EventOnActivate;
        }

        public SceneViewElement SceneViewElement
        {
            get
            {
                if (_sceneViewElement == null) { InitSceneViewElement(); }
                return _sceneViewElement;
            }
        }

        public virtual float WillPointCost { get => TacticalAbilityDef.WillPointCost; }

        public bool UsesWillPoints { get => WillPointCost > 0f; }

        /// <summary>
        /// The 1e-5 tolerance lets rounding such as 2.999995 pass a cost of 3. An actor that is not
        /// a TacticalActor fails whenever the ability has a will point cost.
        /// </summary>
        public bool WillPointRequirementSatisfied
        {
            get
            {
                return !UsesWillPoints
                    || IsTacticalActor && Utl.GreaterThanOrEqualTo(TacticalActor.CharacterStats.WillPoints, WillPointCost, 1E-05f);
            }
        }

        /// <summary>
        /// Order of precedence: explicit override, then the equipment that granted the ability,
        /// then the selected equipment if it carries the required tags.
        /// </summary>
        public Equipment Equipment => OverrideEquipment ??  GetSource<Equipment>() ?? EquipmentWithTags;

        /// <summary>
        /// A negative def cost means the equipment's FractApToUse is used instead, or 0 when there
        /// is no equipment. Example: a def cost of -1 with FractApToUse 0.5 gives a base of 0.5.
        /// GetActionPointFractCost then scales that base through the actor.
        /// </summary>
        public virtual float FractActionPointCost => GetActionPointFractCost(TacticalAbilityDef.ActionPointCost < 0 ? Equipment?.FractApToUse ?? 0 : TacticalAbilityDef.ActionPointCost);

        /// <summary>
        /// Turns the fractional cost into actual action points by way of the actor.
        /// </summary>
        public virtual float ActionPointCost => TacticalActor.CalcActionPointCost(FractActionPointCost);

        /// <summary>
        /// Scaled by the navigation DistanceToAPFactor, giving a value in the units the movement
        /// prediction uses.
        /// </summary>
        public float PredictionActionPointCost => ActionPointCost * TacticalActor.TacticalNav.DistanceToAPFactor;

        public bool UsesActionPoints { get => FractActionPointCost > 0f; }

        /// <summary>
        /// Uses the same 1e-5 tolerance as the will point check. An actor that is not a
        /// TacticalActor fails whenever the ability has an action point cost.
        /// </summary>
        public bool ActionPointRequirementSatisfied
        {
            get
            {
                return !UsesActionPoints
                    || IsTacticalActor && Utl.GreaterThanOrEqualTo(TacticalActor.CharacterStats.ActionPoints, ActionPointCost, 1E-05f);
            }
        }

        public GameTagDef[] ActorTags { get => TacticalAbilityDef.ActorTags; }

        public GameTagDef[] EquipmentTags { get => TacticalAbilityDef.EquipmentTags; }

        public virtual IList<string> TraitsToApply { get => TacticalAbilityDef.TraitsToApply; }

        public virtual IList<string> TraitsRequired { get => TacticalAbilityDef.TraitsRequired; }

        public bool ActorProficiencySatisfied { get => TacticalActor.IsProficientWithEquipment(Equipment); }

        public bool ActorTraitsSatisfied { get => TacticalActor.HasAbilityTraits(TraitsRequired, false); }

        public bool ActorTagsSatisfied { get => TacticalActor.GameTags.ContainsSubset<GameTagDef>(ActorTags, false, null); }

        /// <summary>
        /// All three must hold. GetDisabledStateDefaults reports a failure here as
        /// RequirementsNotMet, after checking actor tags, charges and costs separately.
        /// </summary>
        public bool TraitsTagsRequirementSatisfied { get => ActorTraitsSatisfied && ActorTagsSatisfied && EquipmentTagsSatisfied; }

        public bool ApplyTraitsOnActivate { get => TacticalAbilityDef.ApplyTraitsOnActivate; }

        /// <summary>
        /// Hook that ApplyCosts consults before subtracting anything. Subclasses can return false
        /// for parameters that should be free.
        /// </summary>
        public virtual bool ShouldApplyCosts(object activateParam)
        {
            return true;
        }

        public Equipment SelectedEquipment { get => TacticalActor.Equipments.SelectedEquipment; }

        /// <summary>
        /// Returns the selected equipment only when its tags contain every required tag, and null
        /// when nothing is selected.
        /// </summary>
        public Equipment EquipmentWithTags { get => SelectedEquipment?.GameTags.ContainsSubset(EquipmentTags, false, null) ?? false ? SelectedEquipment : (Equipment)null; }

        /// <summary>
        /// True outright when the def lists no equipment tags. Otherwise some selected equipment
        /// must match them.
        /// </summary>
        public bool EquipmentTagsSatisfied => !HasEquipmentTagsRequirement || EquipmentWithTags != null;

        public virtual bool IgnoredForEndOfCharTurn { get => TacticalAbilityDef.IgnoreForEndOfCharTurn; }

        public bool HasEquipmentTagsRequirement { get => EquipmentTags.Length != 0; }

        public virtual TacticalTargetData OriginTargetData { get => TacticalAbilityDef.TargetingDataDef.Origin; }

        public virtual TacticalTargetData TargetsTargetData { get => TacticalAbilityDef.TargetingDataDef.Target; }

        public bool ActiveAbility { get => TacticalAbilityDef.Active; }

        public bool UsableOnDisabledActor { get => TacticalAbilityDef.UsableOnDisabledActor; }

        public bool UsableOnNonSelectedEquipment { get => TacticalAbilityDef.UsableOnNonSelectedEquipment; }

        public bool UsableOnEquipmentWithInsufficientCharges { get => TacticalAbilityDef.UsableOnEquipmentWithInsufficientCharges; }

        public virtual bool MutatesGameState { get => true; }

        public int TurnNumber { get => TacticalActorBase.TurnNumber; }

        public int UsesThisTurn { get; set; }

        public int UsesPerTurn { get => TacticalAbilityDef.UsesPerTurn; }

        /// <summary>
        /// A UsesPerTurn of zero or less means unlimited. Example: with UsesPerTurn 2, two Activate
        /// calls bring UsesThisTurn to 2, and this stays false until StartTurn resets the count.
        /// </summary>
        public bool CanUseThisTurn { get => UsesPerTurn <= 0 || UsesThisTurn < UsesPerTurn; }

        /// <summary>
        /// A queued action that has not started yet does not count. Only _playingAction in the
        /// Playing state does.
        /// </summary>
        public override bool IsExecuting => _playingAction != null && _playingAction.State == PlayState.Playing;

        public virtual bool IsEnqueued => _nextAction != null;

        /// <summary>
        /// StartPlayingAction sets this to true and ClearPlayingAction sets it to false, so it
        /// covers exactly the running action.
        /// </summary>
        public virtual bool ShouldForceViewInWaitingState { get; protected set; }

        public virtual int AnimType { get => TacticalAbilityDef.AnimType; }

        public virtual KnownState ShownModeToTrack { get => TacticalAbilityDef.ShownModeToTrack; }

        /// <summary>
        /// Needs both the def flag and the actor view showing at least ShownModeToTrack, using the
        /// enum's ordering.
        /// </summary>
        public bool TrackWithCamera => TacticalAbilityDef.TrackWithCamera && TacticalActor.TacticalActorViewBase.ShownMode >= ShownModeToTrack;

        public bool SnapToFloorHeight { get => TacticalAbilityDef.SnapToFloorHeight; }

        /// <summary>
        /// Created lazily from the actor's Timing and kept for the ability's lifetime.
        /// </summary>
        public IUpdateableMonitor Monitor { get => _monitor ?? (_monitor = Timing.CreateMonitor()); }

        public Equipment EquipmentSource => TacUtil.GetSourceOfType<Equipment>(this);

        public string EquipmentSourceName => EquipmentSource.EquipmentDef.ViewElementDef.DisplayName1.Localize(null);

        /// <summary>
        /// Uses the effective Equipment if there is one, otherwise the source equipment.
        /// </summary>
        public string TargetEquipmentName => (Equipment ?? EquipmentSource).EquipmentDef.ViewElementDef.DisplayName1.Localize(null);

        public bool IsFollowup { get; set; }

        public TacticalAbilityTarget LastAbilityTarget { get; private set; }

        /// <summary>
        /// Builds a single floor-layer cast and reuses it. TargetFilterPredicate resets its
        /// direction, distance and origin before each use.
        /// </summary>
        private PhysicsCast GetFloorCast()
        {
            if (_floorCast == null)
            {
                _floorCast = new PhysicsCast
                {
                    LayerMask = UnityLayers.FloorAllMask,
                    SingleResult = true
                };
            }
            return _floorCast;
        }

        /// <summary>
        /// Activate clears this at its start and sets it after the fumble roll. PlayAction reads it
        /// to swap in FumbleAction.
        /// </summary>
        public bool FumbledAction { get; private set; }

        public override bool IsEnabled(IAbilityDisabledStatesFilter filter = null)
        {
            return GetDisabledState(filter) == AbilityDisabledState.NotDisabled;
        }

        /// <summary>
        /// A null filter is replaced by the default filter. The cast means a filter of any other
        /// implementation throws InvalidCastException.
        /// </summary>
        public AbilityDisabledState GetDisabledState(IAbilityDisabledStatesFilter filter = null)
        {
            if (filter == null)
            {
                filter = IgnoredAbilityDisabledStatesFilter.CreateDefaultFilter();
            }
            return GetDisabledStateInternal((IgnoredAbilityDisabledStatesFilter)filter);
        }

        /// <summary>
        /// GetDisabledStateDefaults raises this to at least 1 before comparing it with the current
        /// charges.
        /// </summary>
        public virtual int GetRequiredCharges()
        {
            return TacticalAbilityDef.RequiredCharges;
        }

        /// <summary>
        /// Returns true when the def requires no abilities. Otherwise the actor must hold an
        /// ability instance for every listed def.
        /// </summary>
        public virtual bool RequiredAbilitiesSatisfied()
        {
            foreach (TacticalAbilityDef def in TacticalAbilityDef.AbilitiesRequired)
            {
                if (TacticalActorBase.GetAbilityWithDef<TacticalAbility>(def) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Override point for extra checks. Subclasses can call GetDisabledStateDefaults and add
        /// their own states.
        /// </summary>
        protected virtual AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            return GetDisabledStateDefaults(filter);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is the reason returned, so reordering
        /// changes which reason the interface shows. Actor tags are checked first and cannot be
        /// ignored by the filter. Most later checks can be skipped one by one through the filter.
        /// </summary>
        protected AbilityDisabledState GetDisabledStateDefaults(IgnoredAbilityDisabledStatesFilter filter)
        {
            if (!ActorTagsSatisfied)
            {
                return AbilityDisabledState.IncompatibleWithActor;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.ActorIsDisabled) && !UsableOnDisabledActor && TacticalActor.IsDisabled)
            {
                return AbilityDisabledState.ActorIsDisabled;
            }
            // The hands check only considers the override or source equipment. The fallback to
            // tag-matched selected equipment applies from the next step onward.
            Equipment equipment = OverrideEquipment ?? EquipmentSource;
            if (equipment != null && !filter.IsStateIgnored(AbilityDisabledState.NotEnoughHands) && !equipment.HasEnoughHandsToUse())
            {
                return AbilityDisabledState.NotEnoughHands;
            }
            if (equipment == null && HasEquipmentTagsRequirement)
            {
                equipment = EquipmentWithTags;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.EquipmentIsDisabled) && equipment != null && !equipment.IsUsable)
            {
                return AbilityDisabledState.EquipmentIsDisabled;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.EquipmentNotActive) && equipment != null && !equipment.IsActive)
            {
                return AbilityDisabledState.EquipmentNotActive;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.EquipmentNotSelected) && equipment != null && !equipment.IsSelected && !UsableOnNonSelectedEquipment)
            {
                return AbilityDisabledState.EquipmentNotSelected;
            }
            // The floor of 1 means a def asking for zero charges still needs one. Example:
            // RequiredCharges 0 with CurrentCharges 0 is disabled, unless the equipment has
            // infinite charges or the insufficient-charges flag is set.
            int requiredCharges = Math.Max(1, GetRequiredCharges());
            if (!filter.IsStateIgnored(AbilityDisabledState.NoMoreCharges) && equipment != null && !equipment.InfiniteCharges && equipment.CommonItemData.CurrentCharges < requiredCharges && !UsableOnEquipmentWithInsufficientCharges)
            {
                return AbilityDisabledState.NoMoreCharges;
            }
            // Same test as RequiredAbilitiesSatisfied, but it can be suppressed through the
            // filter.
            if (!filter.IsStateIgnored(AbilityDisabledState.OtherAbilityNeeded) && TacticalAbilityDef.AbilitiesRequired.Length != 0 && TacticalAbilityDef.AbilitiesRequired.Any((TacticalAbilityDef def) => TacticalActor.GetAbilityWithDef<TacticalAbility>(def) == null))
            {
                return AbilityDisabledState.OtherAbilityNeeded;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.NoMoreUsesThisTurn) && !CanUseThisTurn)
            {
                return AbilityDisabledState.NoMoreUsesThisTurn;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.NotEnoughActionPoints) && !ActionPointRequirementSatisfied)
            {
                return AbilityDisabledState.NotEnoughActionPoints;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.NotEnoughWillPoints) && !WillPointRequirementSatisfied)
            {
                return AbilityDisabledState.NotEnoughWillPoints;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.RequirementsNotMet) && !TraitsTagsRequirementSatisfied)
            {
                return AbilityDisabledState.RequirementsNotMet;
            }
            // Relies on the base class's HasValidTargets, which is checked late because gathering
            // targets can cost far more than the checks before it.
            if (!filter.IsStateIgnored(AbilityDisabledState.NoValidTarget) && !HasValidTargets)
            {
                return AbilityDisabledState.NoValidTarget;
            }
            if (!filter.IsStateIgnored(AbilityDisabledState.OffMap) && TacticalActor.IsOffMap)
            {
                return AbilityDisabledState.OffMap;
            }
            // Being stunned only blocks abilities that spend will points.
            if (!filter.IsStateIgnored(AbilityDisabledState.ActorStunned) && UsesWillPoints && TacticalActor.IsStunned)
            {
                return AbilityDisabledState.ActorStunned;
            }
            // Blocks when any of the actor's current statuses has a def listed in
            // DisablingStatuses. The status scan runs before the filter is consulted.
            if ((from x in TacticalActor.Status.GetStatuses<Status>()
                 where TacticalAbilityDef.DisablingStatuses.Contains(x.Def)
                 select x).Any() && !filter.IsStateIgnored(AbilityDisabledState.BlockedByStatus))
            {
                return AbilityDisabledState.BlockedByStatus;
            }
            return AbilityDisabledState.NotDisabled;
        }

        public IEnumerable<TacticalAbilityTarget> GetDefaultTargets()
        {
            return GetDefaultTargets(OriginTargetData);
        }

        /// <summary>
        /// Targets are taken from the ability's own actor at its current position.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetDefaultTargets(TacticalTargetData targetData)
        {
            return GetDefaultTargets(targetData, TacticalActor, TacticalActor.Pos);
        }

        /// <summary>
        /// Picks a generator from TargetResult. Most results return a lazy sequence that is
        /// evaluated on enumeration. ActorAndPosition instead builds a list with the actors first,
        /// then the positions.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetDefaultTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            if (targetData.TargetResult == TargetResult.Actor)
            {
                return GetTargetActors(targetData, sourceActor, sourcePosition);
            }
            if (targetData.TargetResult == TargetResult.Position)
            {
                return GetTargetPositions(targetData, sourceActor, sourcePosition);
            }
            if (targetData.TargetResult == TargetResult.ActorAndPosition)
            {
                List<TacticalAbilityTarget> targets = new List<TacticalAbilityTarget>();
                targets.AddRange(GetTargetActors(targetData, sourceActor, sourcePosition));
                targets.AddRange(GetTargetPositions(targetData, sourceActor, sourcePosition));
                return targets;
            }
            if (targetData.TargetResult == TargetResult.Direction)
            {
                return GetTargetDirections(sourceActor);
            }
            if (targetData.TargetResult == TargetResult.InventoryItem)
            {
                return GetTargetInventoryItems(sourceActor);
            }
            if (targetData.TargetResult == TargetResult.InventoryCompatibleItemEquipmentPair)
            {
                return GetTargetInventoryCompatibleItemEquipmentPairs(sourceActor);
            }
            if (targetData.TargetResult == TargetResult.ItemContainer)
            {
                return GetTargetItemContainers(targetData, sourceActor, sourcePosition);
            }
            if (targetData.TargetResult == TargetResult.InventoryComponent)
            {
                return GetTargetInventoryComponents(targetData, sourceActor, sourcePosition);
            }
            if (targetData.TargetResult == TargetResult.Crate)
            {
                return GetTargetCrates(targetData, sourceActor, sourcePosition);
            }
            if (targetData.TargetResult == TargetResult.Voxel)
            {
                return GetTargetVoxels(targetData, sourcePosition);
            }
            // Any TargetResult that is not handled above ends here.
            throw new ArgumentException("Unsupported TargetResult");
        }

        /// <summary>
        /// Simulation only considers actor targets, measured from the actor's current position,
        /// even for abilities whose TargetResult is something else.
        /// </summary>
        public virtual IEnumerable<TacticalAbilityTarget> GetSimulationTargetActors()
        {
            return GetTargetActors(OriginTargetData, TacticalActor, TacticalActor.Pos);
        }

        public IEnumerable<TacticalAbilityTarget> GetTargets()
        {
            return GetTargets(OriginTargetData, TacticalActor, TacticalActor.Pos);
        }

        public IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData)
        {
            return GetTargets(targetData, TacticalActor, TacticalActor.Pos);
        }

        /// <summary>
        /// Every GetTargets overload ends here, so a subclass overriding this changes targeting for
        /// all of them. Only GetTargetsAt passes a position other than the actor's.
        /// </summary>
        public virtual IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            return GetDefaultTargets(targetData, sourceActor, sourcePosition);
        }

        public IEnumerable<TacticalAbilityTarget> GetTargetsAt(Vector3 sourcePosition)
        {
            return GetTargets(OriginTargetData, TacticalActor, sourcePosition);
        }

        public IEnumerable<TacticalAbilityTarget> GetTargetActors(TacticalTargetData targetData)
        {
            return GetTargetActors(targetData, TacticalActor, TacticalActor.Pos);
        }

        /// <summary>
        /// Keeps living map actors that pass TargetFilterPredicate and orders them nearest first.
        /// Note that the ordering measures from sourceActor.Pos while the filter measures from
        /// sourcePosition. Example: targets 2 and 5 units away come out in that order.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetActors(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            return from a in (from targetActor in sourceActor.Map.GetActors<TacticalActorBase>(null)
                              where targetActor.IsAlive
                              select targetActor)
                 .Where(delegate (TacticalActorBase targetActor)
                 {
                     return TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetActor.Pos);
                 })
                 .Select(a => new TacticalAbilityTarget(a, AttackType.Regular))
                 .OrderBy(x => (x.Actor.Pos - sourceActor.Pos).sqrMagnitude)
                   select a;
        }

        public IEnumerable<TacticalAbilityTarget> GetTargetPositions(TacticalTargetData targetData)
        {
            return GetTargetPositions(targetData, TacticalActor, TacticalActor.Pos);
        }

        /// <summary>
        /// Lazy iterator. An infinite range is replaced by the larger of the map bounds' X and Y
        /// sizes. A square in the XZ plane around the source is then sampled on the grid, and a
        /// downward ray is cast from the map top at each sample point.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetPositions(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            float searchRange = targetData.Range;
            if (float.IsPositiveInfinity(searchRange))
            {
                searchRange = Mathf.Max(TacticalActor.Map.Bounds.size.x, TacticalActor.Map.Bounds.size.y);
            }
            Rect rect = new Rect
            {
                xMin = sourcePosition.x - searchRange,
                yMin = sourcePosition.z - searchRange,
                xMax = sourcePosition.x + searchRange,
                yMax = sourcePosition.z + searchRange
            };

            // Keeps hits whose distance from sourcePosition lies between MinRange and searchRange.
            // The sight line, when required, is drawn from the actor's actual position to a point
            // 0.05 above the hit.
            Func<CastResult, bool> filterPredicate = delegate (CastResult castResult)
            {
                float distance = Vector3.Distance(castResult.Point, sourcePosition);
                bool inRange = targetData.MinRange <= distance && distance <= searchRange;
                if (targetData.LineOfSight != LineOfSightType.Ignore)
                {
                    bool isInLineOfSight = TacticalFactionVision.CheckVisibleLine(sourceActor, sourceActor.Pos, castResult.Point + Vector3.up * 0.05f, 1f, true);
                    return inRange && this.LineOfSightCheck(targetData.LineOfSight, isInLineOfSight);
                }
                return inRange;
            };
            // SingleResult false returns every floor hit in a column, so multi-level maps give one
            // target per floor. MaxDistance equals the map height, so rays from the top reach the
            // bottom.
            PhysicsCast floorCast = new PhysicsCast
            {
                LayerMask = this.GetFloorLayers(targetData, sourceActor),
                MaxDistance = TacticalActor.Map.Bounds.size.y,
                SingleResult = false,
                FilterPredicate = filterPredicate
            };

            IEnumerable<Vector3> gridPoints = TacticalMap.PointsOnXZGrid(rect, TacticalActor.Map.Bounds.max.y, null);
            foreach (Vector3 gridPoint in gridPoints)
            {
                // Keeps only grid points whose flattened offset from the source has a dot product
                // of zero, within 0.01, with some orthogonal direction. If those directions are
                // the unit X and Z axes, an offset of (0,0,3) passes and (2,0,3) is skipped. A
                // zero offset always passes.
                if (targetData.OrthogonalPosition)
                {
                    Vector3 flatPoint = new Vector3(gridPoint.x, 0f, gridPoint.z);
                    Vector3 flatSource = new Vector3(sourcePosition.x, 0f, sourcePosition.z);
                    Vector3 lhs = flatPoint - flatSource;
                    bool isOrthogonal = false;
                    foreach (Vector3 rhs in TacticalMap.OrthogonalGridDirections)
                    {
                        if (Utl.Equals(Vector3.Dot(lhs, rhs), 0f, 0.01f))
                        {
                            isOrthogonal = true;
                            break;
                        }
                    }
                    if (!isOrthogonal)
                    {
                        continue;
                    }
                }
                floorCast.Ray = new Ray(gridPoint, Vector3.down);
                if (floorCast.Cast())
                {
                    foreach (CastResult floorHit in floorCast.Results)
                    {
                        // Each target is lifted 0.05 above the floor, matching the point used in
                        // the sight-line check.
                        yield return new TacticalAbilityTarget(floorHit.Transform.gameObject, floorHit.Point + Vector3.up * 0.05f);
                    }
                }
            }
        }

        /// <summary>
        /// Yields one target per orthogonal grid direction, each with the source actor as its
        /// actor.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetDirections(TacticalActorBase sourceActor)
        {
            return from dir in TacticalMap.OrthogonalGridDirections
                   select new TacticalAbilityTarget(sourceActor, AttackType.Regular)
                   {
                       Direction = dir
                   };
        }

        /// <summary>
        /// Collects every TacticalItem from every InventoryComponent on the source actor. Items of
        /// other types are dropped by OfType.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetInventoryItems(TacticalActorBase sourceActor)
        {
            return from a in Enumerable.OfType<TacticalItem>(from ic in sourceActor.GetComponents<InventoryComponent>()
                                                                 from item in ic.Items
                                                                 select item)
                   select new TacticalAbilityTarget(sourceActor, AttackType.Regular)
                   {
                       TacticalItem = a
                   };
        }

        /// <summary>
        /// Yields nothing unless the source is a TacticalActor with both an inventory and
        /// equipments. For each equipment it first pairs compatible equipped items, skipping the
        /// equipment itself, and then compatible inventory items.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetInventoryCompatibleItemEquipmentPairs(TacticalActorBase sourceActor)
        {
            TacticalActor tacActor = sourceActor as TacticalActor;
            if (tacActor == null)
            {
                yield break;
            }
            if (tacActor.Inventory == null)
            {
                yield break;
            }
            if (tacActor.Equipments == null)
            {
                yield break;
            }
            foreach (Equipment equipment in tacActor.Equipments.Equipments)
            {
                foreach (TacticalItem tacticalItem in Enumerable.OfType<TacticalItem>(TacticalActor.Equipments.Items))
                {
                    if (tacticalItem != equipment && tacticalItem.IsCompatibleWith(equipment))
                    {
                        yield return new TacticalAbilityTarget(tacActor, AttackType.Regular)
                        {
                            TacticalItem = tacticalItem,
                            Equipment = equipment
                        };
                    }
                }
                foreach (TacticalItem inventoryItem in Enumerable.OfType<TacticalItem>(tacActor.Inventory.Items))
                {
                    if (inventoryItem.IsCompatibleWith(equipment))
                    {
                        yield return new TacticalAbilityTarget(tacActor, AttackType.Regular)
                        {
                            TacticalItem = inventoryItem,
                            Equipment = equipment
                        };
                    }
                }
            }
        }

        /// <summary>
        /// These targets carry only the container. The predicate still applies range, faction and
        /// sight rules to the container's position.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetItemContainers(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            return from itemContainer in sourceActor.Map.GetActors<ItemContainer>(null)
                   where this.TargetFilterPredicate(targetData, sourceActor, sourcePosition, itemContainer, itemContainer.Pos)
                   select new TacticalAbilityTarget
                   {
                       ItemContainer = itemContainer
                   };
        }

        /// <summary>
        /// Same as item containers, but only for those with a CrateComponent, and each target also
        /// carries the container's inventory.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetCrates(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            return from itemContainer in sourceActor.Map.GetActors<ItemContainer>(null)
                   where itemContainer.GetComponent<CrateComponent>() != null && this.TargetFilterPredicate(targetData, sourceActor, sourcePosition, itemContainer, itemContainer.Pos)
                   select new TacticalAbilityTarget
                   {
                       ItemContainer = itemContainer,
                       InventoryComponent = itemContainer.Inventory
                   };
        }

        /// <summary>
        /// Filters actors that have an InventoryComponent on their own object, then yields one
        /// target per InventoryComponent found on them or their children.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetInventoryComponents(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
        {
            IEnumerable<TacticalActorBase> inventoryActors = from targetActor in sourceActor.Map.GetActors<TacticalActorBase>(null)
                                                        where targetActor.GetComponent<InventoryComponent>() != null && this.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetActor.Pos)
                                                        select targetActor;
            foreach (TacticalActorBase tacticalActorBase in inventoryActors)
            {
                foreach (InventoryComponent inventoryComponent in tacticalActorBase.GetComponentsInChildren<InventoryComponent>())
                {
                    yield return new TacticalAbilityTarget
                    {
                        InventoryComponent = inventoryComponent
                    };
                }
            }
            yield break;
        }

        /// <summary>
        /// First narrows the voxel search to a cube with side 2×Range, then keeps voxels of the
        /// requested type within a sphere of that range. Example: with Range 3, a voxel at a corner
        /// of the 6-unit cube lies about 5.2 away and is dropped.
        /// </summary>
        public IEnumerable<TacticalAbilityTarget> GetTargetVoxels(TacticalTargetData targetData, Vector3 sourcePosition)
        {
            Bounds bounds = new Bounds(sourcePosition, 2f * targetData.Range * Vector3.one);
            IEnumerable<TacticalVoxel> voxels = TacticalActor.TacticalLevel.VoxelMatrix.GetVoxels(bounds);
            foreach (TacticalVoxel tacticalVoxel in voxels)
            {
                if (targetData.TargetVoxelType == tacticalVoxel.GetVoxelType() && (sourcePosition - tacticalVoxel.Position).magnitude <= targetData.Range)
                {
                    yield return new TacticalAbilityTarget
                    {
                        GameObject = tacticalVoxel.GameObject,
                        PositionToApply = sourcePosition
                    };
                }
            }
            yield break;
        }

        /// <summary>
        /// AllFloors uses every floor layer, and ActorWalkableFloors uses only those the source
        /// actor can navigate. Any other setting throws.
        /// </summary>
        private LayerMask GetFloorLayers(TacticalTargetData targetData, TacticalActorBase sourceActor)
        {
            switch (targetData.FloorPositions)
            {
                case FloorPositionType.AllFloors:
                    return UnityLayers.FloorAllMask;
                case FloorPositionType.ActorWalkableFloors:
                    return sourceActor.NavigationComponent.FloorLayers;
                default:
                    throw new ArgumentException("Unsupported FloorPositionType in targetData in ability " + TacticalAbilityDef.name);
            }
        }

        /// <summary>
        /// Checks run in order and the first failure returns false. Targeting oneself, when
        /// allowed, returns true straight away and skips the range, faction and sight checks.
        /// </summary>
        protected virtual bool TargetFilterPredicate(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, TacticalActorBase targetActor, Vector3 targetPosition)
        {
            if (!targetActor.Interactable) { return false; }
            if (targetData.TargetTags.Any() && !targetActor.HasGameTags(targetData.TargetTags, false)) { return false; }

            bool sourceIsTarget = sourceActor == targetActor;
            if (targetData.TargetSelf && sourceIsTarget) { return true; }
            if (!targetData.TargetSelf && sourceIsTarget) { return false; }

            // The maximum range is extended by the target's navigation agent radius, but MinRange
            // is compared with the raw distance.
            float extendedRange = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(targetData.Range, targetActor);
            float distance = Vector3.Distance(sourcePosition, targetPosition);
            if (distance < targetData.MinRange) { return false; }
            bool inRange = distance <= extendedRange;
            // If the 3D distance is too far, the check is retried with the source moved to the
            // target's height. Example: if the extended range is 5, source (0,0,0) and target
            // (3,4,4) are 6.4 apart and fail, but the levelled source (0,4,0) is exactly 5 away
            // and passes.
            if (!inRange && targetData.HorizontalRangeOnly)
            {
                Vector3 levelSource = Utl.SetY(sourcePosition, targetPosition.y);
                inRange = (Vector3.Distance(levelSource, targetPosition) <= extendedRange);
            }
            if (!inRange) { return false; }

            // The target's relation to the source must match at least one of the enabled
            // categories: friend, neutral or enemy.
            bool targetFriendliesValid = targetData.TargetFriendlies && sourceActor.RelationTo(targetActor) == FactionRelation.Friend;
            bool targetNeutralsValid = targetData.TargetNeutrals && sourceActor.RelationTo(targetActor) == FactionRelation.Neutral;
            bool targetEnemiesValid = targetData.TargetEnemies && sourceActor.RelationTo(targetActor) == FactionRelation.Enemy;
            if (!(targetFriendliesValid || targetNeutralsValid || targetEnemiesValid)) { return false; }

            bool factionVisibilityMatches = true;
            // Faction visibility uses whether the source faction has revealed the target, not a
            // geometric line.
            if (targetData.FactionVisibility != LineOfSightType.Ignore)
            {
                bool isInLineOfSight = sourceActor.TacticalFaction.Vision.IsRevealed(targetActor);
                factionVisibilityMatches = LineOfSightCheck(targetData.FactionVisibility, isInLineOfSight);
            }
            if (!factionVisibilityMatches) { return false; }

            bool lineOfSightMatches = true;
            if (targetData.LineOfSight != LineOfSightType.Ignore)
            {
                bool hasLineOfSight = TacticalFactionVision.CheckVisibleLineBetweenActors(sourceActor, sourcePosition, targetActor, true, null, 1f);
                // When direct sight fails and peeking is allowed, candidate points in a ring
                // between agentRadius and agentRadius+1 around the source are tried. A point is
                // only tested when the cover in its direction is None and the 1-unit downward
                // floor cast from just above it finds nothing. The first point that gains sight
                // ends the search.
                if (!hasLineOfSight && targetData.CanPeekFromEdge)
                {
                    PhysicsCast floorCast = GetFloorCast();
                    floorCast.Ray.direction = Vector3.down;
                    floorCast.MaxDistance = 1f;
                    float agentRadius = sourceActor.NavigationComponent.AgentNavSettings.AgentRadius;
                    foreach (Vector3 peekPoint in TacticalMap.GetPositionsInRange(sourcePosition, agentRadius, agentRadius + 1f))
                    {
                        Vector3 peekDirection = (peekPoint - sourcePosition).normalized;
                        if (sourceActor.Map.GetCoverInfoInDirection(sourcePosition, peekDirection, sourceActor.TacticalPerceptionBase.VisionHeight).CoverType == CoverType.None)
                        {
                            floorCast.Ray.origin = peekPoint + Vector3.up * 0.05f;
                            if (!floorCast.Cast())
                            {
                                hasLineOfSight = TacticalFactionVision.CheckVisibleLineBetweenActors(sourceActor, peekPoint, targetActor, false, null, 1f);
                                if (hasLineOfSight) break;
                            }
                        }
                    }
                }
                lineOfSightMatches = LineOfSightCheck(targetData.LineOfSight, hasLineOfSight);
            }
            if (!lineOfSightMatches) { return false; }

            return true;
        }

        /// <summary>
        /// Returns false for any type other than InSight or NotInSight, so callers handle Ignore
        /// before calling this.
        /// </summary>
        private bool LineOfSightCheck(LineOfSightType lineOfSightType, bool isInLineOfSight)
        {
            return (lineOfSightType == LineOfSightType.InSight && isInLineOfSight) || (lineOfSightType == LineOfSightType.NotInSight && !isInLineOfSight);
        }

        /// <summary>
        /// Does nothing for actors that are not TacticalActors, because only they hold ability
        /// traits.
        /// </summary>
        protected void ApplyAbilityTraits()
        {
            if (!IsTacticalActor)
            {
                return;
            }
            TacticalActor.SetAbilityTraits(TraitsToApply);
        }

        /// <summary>
        /// Zero costs, within 1e-5, and non-tactical actors keep the base value. Otherwise the
        /// actor may adjust the cost for this ability.
        /// </summary>
        private float GetActionPointFractCost(float baseFract)
        {
            if (Utl.IsZero(baseFract, 1E-05f) || !IsTacticalActor)
            {
                return baseFract;
            }
            return TacticalActor.CalcFractActionPointCost(baseFract, this);
        }

        /// <summary>
        /// Subtracts action points and then will points, each only when the cost is above zero and
        /// the actor is a TacticalActor.
        /// </summary>
        protected virtual void ApplyCosts(object parameter)
        {
            if (!ShouldApplyCosts(parameter))
                return;
            if (IsTacticalActor && UsesActionPoints)
            {
                TacticalActor.CharacterStats.ActionPoints.Subtract(ActionPointCost);
            }
            if (IsTacticalActor && UsesWillPoints)
            {
                TacticalActor.CharacterStats.WillPoints.Subtract(WillPointCost);
            }
        }

        /// <summary>
        /// Queues the action behind the current one instead of starting it. It uses the same camera
        /// wait and start/end callbacks as PlayAction, but does not check FumbledAction.
        /// </summary>
        public void EnqueueAction(Func<PlayingAction, IEnumerator<NextUpdate>> action, object parameter, bool soloAfterCurrent = false)
        {
            _nextAction = ActionComponent.PlayActionAfterCurrent(ActionChannel.ActorActions, soloAfterCurrent, parameter, CreateWaitingForCameraBlendingAction(action), StartPlayingAction, ClearPlayingAction);
            TacticalActorBase.OnAbilityEnqueued(this);
        }

        /// <summary>
        /// Waits frame by frame until the camera director stops chasing, and returns at once if
        /// there is no actor or director.
        /// </summary>
        private IEnumerator<NextUpdate> WaitForCameraChase()
        {
            if (TacticalActorBase == null)
                yield break;
            CameraDirector camera = TacticalActorBase.CameraDirector;
            if (camera == null)
                yield break;
            while (camera.Chasing)
                yield return NextUpdate.NextFrame;
            yield break;
        }

        /// <summary>
        /// The camera wait happens only for tracked abilities, so the action's visuals start after
        /// the camera has arrived.
        /// </summary>
        private IEnumerator<NextUpdate> WaitingForCameraBlendingAction(Func<PlayingAction, IEnumerator<NextUpdate>> actionFunc, PlayingAction action)
        {
            if (TrackWithCamera)
                yield return Timing.Call(WaitForCameraChase());
            yield return Timing.Call(actionFunc(action));
            yield break;
        }

        /// <summary>
        /// Wraps the coroutine factory so that ActionComponent receives the same delegate type,
        /// with the camera wait added in front.
        /// </summary>
        private Func<PlayingAction, IEnumerator<NextUpdate>> CreateWaitingForCameraBlendingAction(Func<PlayingAction, IEnumerator<NextUpdate>> actionFunc)
        {
            return (action) => WaitingForCameraBlendingAction(actionFunc, action);
        }

        /// <summary>
        /// A fumbled activation runs FumbleAction in place of the requested coroutine. If an action
        /// is already playing, an error is logged, but the new action still starts and replaces
        /// _playingAction.
        /// </summary>
        public void PlayAction(Func<PlayingAction, IEnumerator<NextUpdate>> action, object parameter = null)
        {
            if (FumbledAction)
            {
                PlayFumbleAction(parameter);
                return;
            }
            if (_playingAction != null)
            {
                Debug.LogError($"Ability {TacticalAbilityDef.name} of type {base.GetType().Name} activated by {Actor} is trying to play action while another one is running: {_playingAction.Coroutine.Target.GetType().Name}.{_playingAction.Coroutine.Method.Name}()");
            }
            _playingAction = ActionComponent.PlayAction(ActionChannel.ActorActions, true, parameter, CreateWaitingForCameraBlendingAction(action), StartPlayingAction, ClearPlayingAction);
        }

        private void PlayFumbleAction(object parameter)
        {
            _playingAction = ActionComponent.PlayAction(ActionChannel.ActorActions, true, parameter, FumbleAction, StartPlayingAction, ClearPlayingAction);
        }

        /// <summary>
        /// Shows the notification and plays the sound, then ends within the same step. Its end
        /// still passes through ClearPlayingAction, so end-of-action handling such as EndsTurn
        /// still runs.
        /// </summary>
        private IEnumerator<NextUpdate> FumbleAction(PlayingAction action)
        {
            Debug.Log($"{Actor} fumbled Ability {GetType().Name}");
            TacticalActor.TacticalActorView.ShowNotification("Fumbled", new object[]
            {
                this
            });
            TacticalActor.TacActorEventusComponent.RaiseEvent(PhoenixPoint.Common.Core.SharedData.GetSharedDataFromGame().SharedSoundEvents.Fumble, false);
            yield break;
        }

        /// <summary>
        /// Called when the action begins. The activation event is raised through the actor's
        /// eventus component if it has one, otherwise directly through the game's EventusManager
        /// with a context built from the actor's tags. Clearing reports here means reports gathered
        /// during this action belong to it alone.
        /// </summary>
        protected void StartPlayingAction(PlayingAction action)
        {
            TacticalActorBase.AddExecutingAbility(this);
            ShouldForceViewInWaitingState = true;
            TacticalEventDef eventOnActivate = GetEventOnActivate(action.Param);
            if (eventOnActivate != null)
            {
                TacActorBaseEventusComponent eventusComponent = TacticalActorBase.GetComponent<TacActorBaseEventusComponent>();
                if (eventusComponent)
                {
                    eventusComponent.RaiseEvent(eventOnActivate, false);
                }
                else
                {
                    GameTagsWorldEventContext context = new GameTagsWorldEventContext(TacticalActorBase, TacticalActorBase.transform, TacticalActorBase.GameTags);
                    GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(eventOnActivate, context);
                }
            }
            if (ShouldClearTacticalAbilityReports)
            {
                TacticalActorBase.TacticalLevel.TacticalAbilityReports.Clear();
            }
        }

        /// <summary>
        /// Called when the action ends. The ability is unregistered and end-of-action handling runs
        /// first. The monitor is then pulsed to wake Execute waiters, and finally the actor and the
        /// level are notified. The actor comes from the action's component, not from Actor.
        /// </summary>
        protected void ClearPlayingAction(PlayingAction action)
        {
            if (action == _nextAction)
            {
                _playingAction = _nextAction;
                _nextAction = null;
            }
            TacticalActorBase actionActor = action.ActionComponent.GetComponent<TacticalActorBase>();
            _playingAction = null;
            ShouldForceViewInWaitingState = false;
            actionActor.RemoveExecutingAbility(this);
            OnPlayingActionEnd(action);
            if (_monitor != null)
            {
                _monitor.PulseAll();
            }
            TacticalActor playingActor = actionActor as TacticalActor;
            if (playingActor != null)
            {
                playingActor.OnAbilityExecuteFinished(this, action.Param);
            }
            actionActor.TacticalLevel.AbilityExecuted(this, action.Param);
        }

        /// <summary>
        /// By default, abilities that mutate game state reset the reports at start and flush them
        /// at end. Others leave the reports of the surrounding action intact.
        /// </summary>
        protected virtual bool ShouldClearTacticalAbilityReports
        {
            get
            {
                return MutatesGameState;
            }
        }

        /// <summary>
        /// EndsTurn abilities activate the actor's EndTurnAbility if it has one. The camera hint
        /// added in Activate is removed, and pending damage reports raise their events before being
        /// cleared.
        /// </summary>
        protected virtual void OnPlayingActionEnd(PlayingAction action)
        {
            TacticalActorBase actionActor = action.ActionComponent.GetComponent<TacticalActorBase>();
            if (TacticalAbilityDef.EndsTurn)
            {
                EndTurnAbility ability = actionActor.GetAbility<EndTurnAbility>();
                if (ability != null)
                {
                    ability.Activate(null);
                }
            }
            if (TacticalAbilityDef.TrackWithCamera)
            {
                actionActor.CameraDirector.RemoveHint(CameraDirectorHint.AbilityActivated);
            }
            if (ShouldClearTacticalAbilityReports)
            {
                TacticalAbilityReport.RaiseDamageEvents(actionActor.TacticalLevel.TacticalAbilityReports.Reports);
                actionActor.TacticalLevel.TacticalAbilityReports.Clear();
            }
        }

        /// <summary>
        /// Order matters. Uses and costs are applied before the fumble roll, so a fumbled use still
        /// counts and still pays. For actors that are not TacticalActors, activation stops after
        /// the costs: no camera hint, fumble roll, level notification or override propagation.
        /// </summary>
        public override void Activate(object parameter = null)
        {
            FumbledAction = false;
            Debug.Log($"Ability {TacticalAbilityDef.name} of type {GetType().Name} activated by {Actor} at {Actor.Pos}. Parameter: <{parameter}>. Source: <{Source}>. Equipment: <{(IsTacticalActor ? Equipment?.ToString() : "")}>", Actor);
            LastAbilityTarget = (parameter as TacticalAbilityTarget);
            Equipment equipment = Source as Equipment;
            // Equipment that grants the ability is selected first, unless the def allows use while
            // it is not selected.
            if (equipment != null && !equipment.IsSelected && !TacticalAbilityDef.UsableOnNonSelectedEquipment)
            {
                TacticalActor.Equipments.SetSelectedEquipment(equipment);
            }
            base.Activate(parameter);
            UsesThisTurn = UsesThisTurn + 1;
            if (ApplyTraitsOnActivate)
            {
                ApplyAbilityTraits();
            }
            ApplyCosts(parameter);
            if (!IsTacticalActor)
            {
                return;
            }
            if (TrackWithCamera)
            {
                TacticalActor.CameraDirector.Hint(CameraDirectorHint.AbilityActivated, new TacAbilityDirectorParams(this)
                {
                    AbilityTarget = LastAbilityTarget
                });
            }
            FumbledAction = FumbleActionCheck();
            TacticalActor.TacticalLevel.AbilityActivating(this, parameter);

            // Every ability of the actor that requires this trait is pointed at this ability's
            // effective equipment through OverrideEquipment.
            string eqTrait = TacticalAbilityDef.OverrideEquipmentTrait;
            if (!Global.IsNullOrEmpty(eqTrait))
            {
                foreach (TacticalAbility activeAbility in TacticalActor.GetAbilitiesFiltered<TacticalAbility>().Where((TacticalAbility a) => a.TraitsRequired.Contains(eqTrait)))
                {
                    activeAbility.OverrideEquipment = this.Equipment;
                }
            }
        }


        /// <summary>
        /// Only equipment sources the actor is not proficient with can fumble. Random.Range over
        /// integers excludes its upper bound, giving 0 to 99, so a FumblePerc of 25 fumbles 25% of
        /// the time, 0 never does, and 100 or more always does.
        /// </summary>
        protected virtual bool FumbleActionCheck()
        {
            return (Source is Equipment && !TacticalActor.IsProficientWithEquipment((Equipment)Source)
                && UnityEngine.Random.Range(0, 100) < ((Equipment)(Source)).EquipmentDef.FumblePerc);
        }

        /// <summary>
        /// Removes only the first trait entry that matches case-insensitively, and only after
        /// HasAbilityTrait reports the trait as present.
        /// </summary>
        public void ClearAbilityOverrideEquipment()
        {
            OverrideEquipment = null;
            string overrideTrait = TacticalAbilityDef.OverrideEquipmentTrait;
            if (!string.IsNullOrEmpty(overrideTrait) && TacticalActor.HasAbilityTrait(overrideTrait))
            {
                TacticalActor.AbilityTraits.RemoveAt(TacticalActor.AbilityTraits.FindIndex((string t) => t.Equals(overrideTrait, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Waits on Monitor only if Activate started an action synchronously. If it only enqueued
        /// one, or played nothing, the coroutine ends immediately.
        /// </summary>
        public IEnumerator<NextUpdate> Execute(object parameter = null)
        {
            Activate(parameter);
            if (IsExecuting)
            {
                yield return new NextUpdate(Monitor);
            }
            yield break;
        }

        /// <summary>
        /// Non-iterator form of Execute. It returns ThisFrame when nothing is executing after
        /// activation.
        /// </summary>
        public NextUpdate ExecuteAndWait(object parameter = null)
        {
            Activate(parameter);
            if (IsExecuting)
            {
                return new NextUpdate(Monitor);
            }
            return NextUpdate.ThisFrame;
        }

        /// <summary>
        /// Resets the per-turn use count that CanUseThisTurn compares against UsesPerTurn.
        /// </summary>
        public virtual void StartTurn()
        {
            UsesThisTurn = 0;
        }

        public virtual void EndTurn()
        {
        }

        /// <summary>
        /// The integer parameter is set before the trigger, so the animator sees the right action
        /// type when the transition fires.
        /// </summary>
        public void StartActionAnimation()
        {
            Animator.SetInteger("ActionType", AnimType);
            Animator.SetTrigger("Action");
        }

        public void OverrideDefaultActionAnimationClip()
        {
            TacticalActor.OverrideDefaultActionAnimationClip(this);
        }

        /// <summary>
        /// A negative AnimType means no animation, and the coroutine finishes at once. Otherwise it
        /// waits for the "ActionDo" animation event, with 10 as the timeout argument.
        /// </summary>
        public IEnumerator<NextUpdate> DoActionAnimation(bool overrideDefault = false)
        {
            if (AnimType >= 0)
            {
                if (overrideDefault)
                {
                    OverrideDefaultActionAnimationClip();
                }
                StartActionAnimation();
                yield return Timing.Call(AnimEvents.WaitForEvent("ActionDo", 10f), null);
            }
            yield break;
        }

        public IEnumerator<NextUpdate> WaitForActionAnimationEnd()
        {
            if (AnimType >= 0)
            {
                yield return Timing.Call(AnimEvents.WaitForEvent("ActionEnd", 10f), null);
            }
            yield break;
        }

        /// <summary>
        /// SimulatesDamage defaults to false, so this is only reached for subclasses that set the
        /// flag without overriding this method, or through direct misuse.
        /// </summary>
        public virtual void Simulate(TacticalAbilityTarget target, DamagePredictor predictor)
        {
            throw new NotSupportedException(this.TacticalAbilityDef.name + " has no Simulate method implemented or is called with SimulatesDamage flag not raised!");
        }

        /// <summary>
        /// Answers interpolation lookups by key, falling back to the default value lookup unless a
        /// subclass overrides this.
        /// </summary>
        public virtual object GetValue(string key)
        {
            return this.GetDefaultValue(key);
        }
    }
}
