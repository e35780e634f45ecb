/*
 * Puts a configured status on actors, either on activation against a chosen target or passively on
 * triggers such as the ability being added, turn start or end, actor movement (aura) and proximity
 * or faction-knowledge changes. Each managed instance is identified by the def's StatusDef
 * together with the object from GetStatusSource, and that pair is how existing instances are found
 * before adding or removing. Passive setups may apply once to the owner on adding, and
 * SubscribeEvents hooks level events for aura and proximity modes. Aura mode re-checks actors
 * against TargetFilterPredicate and adds or removes the status per actor, while proximity mode
 * re-checks the owner's own conditions. AbilityRemovingStart undoes this when the ability is
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class ApplyStatusAbility : TacticalAbility, IEventfulAbility
    {
        public ApplyStatusAbilityDef ApplyStatusAbilityDef => this.Def<ApplyStatusAbilityDef>();

        /// <summary>
        /// True only when GetTargets yields at least one target; the enumeration stops at the first
        /// one.
        /// </summary>
        public override bool HasValidTargets => GetTargets().Any<TacticalAbilityTarget>();

        /// <summary>
        /// Both triggers make AbilityAdded apply the status to the owner right away.
        /// </summary>
        public bool ShouldApplyOnAdding => ApplyStatusAbilityDef.StatusApplicationTrigger == StatusApplicationTrigger.AbilityAdded
                                           || ApplyStatusAbilityDef.StatusApplicationTrigger == StatusApplicationTrigger.ActorEnterPlay;


        public bool IsAura => ApplyStatusAbilityDef.StatusApplicationTrigger == StatusApplicationTrigger.ActorMovedAura;

        public bool IsProximity => ApplyStatusAbilityDef.StatusApplicationTrigger == StatusApplicationTrigger.ProximityToActors;


        /// <summary>
        /// The result is what TryGetStatusFromActor matches a status's Source against, so a status
        /// with the same def added from another source is not treated as this ability's.
        /// </summary>
        private object GetStatusSource()
        {
            switch (ApplyStatusAbilityDef.StatusSource)
            {
                case StatusSource.Ability:
                    return ApplyStatusAbilityDef;
                case StatusSource.AbilitySource:

                    return TacUtil.GetSourceBaseDef(Source);
                case StatusSource.Actor:
                    return TacticalActorBase;
                default:
                    // Any StatusSource value besides the three handled ones throws.
                    throw new ArgumentOutOfRangeException("ApplyStatusAbilityDef.StatusSource");
            }
        }

        /// <summary>
        /// Adds the status to the affected unit
        /// </summary>
        public override void AbilityAdded()
        {
            base.AbilityAdded();
            // Active abilities apply their status only through Activate, so none of the passive
            // application or event hooking happens for them.
            if (ActiveAbility)
            {
                return;
            }

            // Owners without a status container are skipped here.
            if (ShouldApplyOnAdding && TacticalActorBase.Status != null)
            {
                ApplyStatusIfNotApplied(TacticalActorBase);
            }

            // Only aura and proximity triggers attach handlers; for other triggers this does
            // nothing.
            SubscribeEvents();
        }

        /// <summary>
        /// Returns the first status with the configured StatusDef whose Source equals the current
        /// status source, or null when there is none.
        /// </summary>
        private Status TryGetStatusFromActor(TacticalActorBase actor)
        {
            return actor.Status.Statuses.FirstOrDefault(s => s.Def == ApplyStatusAbilityDef.StatusDef && s.Source == GetStatusSource());
        }

        /// <summary>
        /// Returns the instance that was already on the actor, or null when a new one had to be
        /// applied, so a null result does not mean nothing was applied.
        /// </summary>
        public Status ApplyStatusIfNotApplied(TacticalActorBase actor)
        {
            Status existingStatus = TryGetStatusFromActor(actor);
            if (existingStatus == null)
            {
                actor.Status.ApplyStatus(ApplyStatusAbilityDef.StatusDef, GetStatusSource());
            }
            
            return existingStatus;
        }

        /// <summary>
        /// Removes the status from the affected unit
        /// </summary>
        public override void AbilityRemovingStart()
        {
            base.AbilityRemovingStart();
            // Active abilities and defs without RemoveStatusOnAbilityRemoving return here, which
            // also skips unhooking events and the aura pass below.
            if (ActiveAbility || !ApplyStatusAbilityDef.RemoveStatusOnAbilityRemoving)
            {
                return;
            }
            // Only the owner's own instance is removed here; instances on other actors are handled
            // by the aura pass below.
            Status existingStatus = TryGetStatusFromActor(TacticalActorBase);
            if (existingStatus != null)
            {
                TacticalActorBase.Status.UnapplyStatus(existingStatus);
            }

            UnsubscribeEvents();
            if (IsAura)
            {
                // Re-checks every actor with a status container, without the relation filter, from
                // a fixed source position rather than the owner's; those that fail
                // TargetFilterPredicate from there lose the status, and those that still pass keep
                // or gain it.
                ToggleStatusForAll(Vector3.up * 9001.0f, false);
            }
        }

        /// <summary>
        /// Applies the status to the targets of the ability
        /// </summary>
        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            // Runs ApplyStatusCrt as a played action, with parameter passed through as the
            // action's Param.
            PlayAction(ApplyStatusCrt, parameter);
        }
        
        private IEnumerator<NextUpdate> ApplyStatusCrt(PlayingAction action)
        {
            // The parameter must be a TacticalAbilityTarget; anything else fails this cast.
            TacticalAbilityTarget abilityTarget = (TacticalAbilityTarget)action.Param;
            // Turning is skipped when the owner is not a TacticalActor or targets itself.
            if (TacticalActor != null && TacticalActor != abilityTarget.Actor)
            {
                yield return Timing.Call(TacticalActor.TacticalNav.Face(abilityTarget.GetWorkingPosition() - TacticalActor.Pos));
            }
            yield return Timing.Call(DoActionAnimation());
            // In this mode the chosen target only decides facing; the status goes to every actor
            // returned by GetTargetActors for the origin target data.
            if (ApplyStatusAbilityDef.ApplyStatusToAllTargets)
            {
                foreach (TacticalAbilityTarget targetActor in GetTargetActors(OriginTargetData))
                {
                    // ApplyStatus is called directly here, without the existing-instance check
                    // that ApplyStatusIfNotApplied does.
                    targetActor.Actor.Status.ApplyStatus(ApplyStatusAbilityDef.StatusDef, GetStatusSource());
                }
            }
            else
            {
                abilityTarget.GetTargetActor().Status.ApplyStatus(ApplyStatusAbilityDef.StatusDef, GetStatusSource());
            }
            yield return Timing.Call(WaitForActionAnimationEnd());
        }
     
        public override void StartTurn()
        {
            base.StartTurn();
            // The aura is refreshed from the owner's position at every turn start, before and
            // apart from the active and trigger checks below.
            if (IsAura)
            {
                ToggleStatusForAll(TacticalActorBase.Pos, true);
            }

            // Only passive abilities with the StartTurn trigger apply to the owner here; EndTurn
            // below does the same for its own trigger.
            if (ActiveAbility || ApplyStatusAbilityDef.StatusApplicationTrigger != StatusApplicationTrigger.StartTurn)
            {
                return;
            }

            ApplyStatusIfNotApplied(TacticalActorBase);

        }

        public override void EndTurn()
        {
            base.EndTurn();
            if (ActiveAbility || ApplyStatusAbilityDef.StatusApplicationTrigger != StatusApplicationTrigger.EndTurn)
            {
                return;
            }

            ApplyStatusIfNotApplied(TacticalActorBase);
        }

        private void OnActorMovedInNewTile(TacticalActorBase movedActor, Vector3 oldTilePos, Vector3 newTilePos)
        {
            // Movement outside a playing turn is ignored.
            if (TacticalActorBase.TacticalLevel.TurnIsPlaying)
            {
                // When the owner moves, every relation-filtered actor is re-checked from the new
                // tile; when another actor moves, only that actor is re-checked, using the owner's
                // current position and the mover's new tile.
                if (movedActor == TacticalActorBase)
                {
                    ToggleStatusForAll(newTilePos, true);
                }
                else if (movedActor.Status != null)
                {
                    SetAuraStatusForActor(movedActor, TacticalActorBase.Pos, newTilePos);
                }
            }
        }

        private void OnActorMovedInNewTileForProximityChecks(TacticalActorBase actor, Vector3 oldTile, Vector3 newTile)
        {
            // Any actor's move during a playing turn re-runs the owner's proximity check.
            if (TacticalActorBase.TacticalLevel.TurnIsPlaying)
            {
                SetProximityStatus();
            }
        }

        private void OnFactionKnowledgeChanged(TacticalFaction faction)
        {
            // Only knowledge changes of the owner's own faction trigger a re-check.
            if (TacticalActorBase.TacticalFaction == faction)
            {
                SetProximityStatus();
            }
        }

        private void OnActorFactionChanged(TacticalActorBase actor, TacticalFaction prevfaction)
        {
            if (TacticalActorBase.TacticalLevel.TurnIsPlaying)
            {
                // Proximity and aura modes share this faction-change hook, and the trigger decides
                // which path runs.
                if (IsProximity)
                {
                    SetProximityStatus();
                }
                else if (IsAura)
                {
                    // If the owner itself changed faction, its relation to everyone may differ, so
                    // all actors with a status container are re-checked; otherwise only the actor
                    // that changed is.
                    if (actor == TacticalActorBase)
                    {
                        foreach (TacticalActorBase affectedActor in TacticalActorBase.Map.GetActors<TacticalActorBase>(a => a.Status != null))
                        {
                            SetAuraStatusForActor(affectedActor, TacticalActorBase.Pos, affectedActor.Pos);
                        }
                    }
                    else if (actor.Status != null)
                    {
                        SetAuraStatusForActor(actor, TacticalActorBase.Pos, actor.Pos);
                    }
                }
            }
        }

        /// <summary>
        /// With applyRelationFilter true the actors come from TargetRelationFilterPredicate, so
        /// those excluded by relation are not visited and keep whatever status they have; with
        /// false every actor with a status container is re-checked.
        /// </summary>
        private void ToggleStatusForAll(Vector3 sourcePosition, bool applyRelationFilter)
        {
            IEnumerable<TacticalActorBase> affectedActors = applyRelationFilter ?
                TacticalActorBase.Map.GetActors<TacticalActorBase>(TargetRelationFilterPredicate) : TacticalActorBase.Map.GetActors<TacticalActorBase>(a => a.Status != null);

            foreach (TacticalActorBase actor in affectedActors)
            {
                SetAuraStatusForActor(actor, sourcePosition, actor.Pos);
            }
        }

        /// <summary>
        /// Checks the ability's target conditions, then the status's application conditions,
        /// against the owner itself; the first failure removes the owner's instance and stops, and
        /// if all pass the status is applied once.
        /// </summary>
        private void SetProximityStatus()
        {
            // StatusDef is cast to TacStatusDef here, so this path needs the status def to be of
            // that type.
            foreach (EffectConditionDef condition in ApplyStatusAbilityDef.TargetApplicationConditions.Concat(((TacStatusDef)ApplyStatusAbilityDef.StatusDef).ApplicationConditions))
            {
                if (!condition.ConditionMet(TacticalActorBase))
                {
                    Status existingStatus = TryGetStatusFromActor(TacticalActorBase);
                    if (existingStatus != null)
                    {
                        TacticalActorBase.Status.UnapplyStatus(existingStatus);
                    }
                    return;
                }
            }

            ApplyStatusIfNotApplied(TacticalActorBase);
        }

        /// <summary>
        /// Pre-filter for aura scans: dead actors and actors without a status container are
        /// excluded, then the owner's relation to the target picks which targeting flag of
        /// OriginTargetData decides.
        /// </summary>
        private bool TargetRelationFilterPredicate(TacticalActorBase targetActor)
        {
            if (targetActor.IsDead || targetActor.Status == null)
            {
                return false;
            }

            switch (TacticalActorBase.RelationTo(targetActor))
            {
                case FactionRelation.Enemy:
                    return OriginTargetData.TargetEnemies;
                case FactionRelation.Neutral:
                    return OriginTargetData.TargetNeutrals;
                case FactionRelation.Friend:
                    return OriginTargetData.TargetFriendlies;
                // All passes if any one of the three flags is set.
                case FactionRelation.All:
                    return OriginTargetData.TargetEnemies || OriginTargetData.TargetNeutrals || OriginTargetData.TargetFriendlies;
                default:
                    throw new NotSupportedException("Invalid faction relation!");
            }
        }

        /// <summary>
        /// Makes having the status match TargetFilterPredicate from the given positions: present
        /// and invalid removes it, absent and valid applies it, and the other two cases leave it as
        /// is.
        /// </summary>
        private void SetAuraStatusForActor(TacticalActorBase targetActor, Vector3 sourcePosition, Vector3 targetPosition)
        {
            Status existingStatus = TryGetStatusFromActor(targetActor);
            bool validTarget = TargetFilterPredicate(OriginTargetData, TacticalActorBase, sourcePosition, targetActor, targetPosition);
            if (existingStatus != null)
            {
                if (!validTarget)
                {
                    targetActor.Status.UnapplyStatus(existingStatus);
                }
                return;
            }

            if (validTarget)
            {
                ApplyStatusIfNotApplied(targetActor);
            }
        }

        /// <summary>
        /// Checks in order: dead or without a status container, the base targeting rules, each of
        /// the ability's TargetApplicationConditions, then the status's own ApplicationConditions
        /// when StatusDef is a TacStatusDef, and last the optional willpower comparison; the first
        /// failure rejects.
        /// </summary>
        protected override bool TargetFilterPredicate(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, TacticalActorBase targetActor, Vector3 targetPosition)
        {
            if (targetActor.IsDead || targetActor.Status == null)
            {
                return false;
            }
            
            if (!base.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetPosition))
            {
                return false;
            }
            
            foreach (EffectConditionDef targetApplicationCondition in ApplyStatusAbilityDef.TargetApplicationConditions)
            {
                if (!targetApplicationCondition.ConditionMet(targetActor))
                {
                    return false;
                }
            }

            if (ApplyStatusAbilityDef.StatusDef is TacStatusDef tacStatusDef)
            {
                foreach (EffectConditionDef targetApplicationCondition in tacStatusDef.ApplicationConditions)
                {
                    if (!targetApplicationCondition.ConditionMet(targetActor))
                    {
                        return false;
                    }
                }
            }
           
            if (ApplyStatusAbilityDef.CheckAgainstTargetWillpower)
            {
                // Compares the target's WillPoints stat with the owner's Willpower; for example a
                // target at 12 against an owner at 15 passes, and a target at 18 is rejected.
                if (!Utl.LesserThanOrEqualTo(targetActor.Status.GetStat(StatModificationTarget.WillPoints.ToString()), TacticalActor.CharacterStats.Willpower))
                {
                    return false;
                }
            }

            return true;
        }

        public void SubscribeEvents()
        {
            // Aura and proximity are different trigger values, so at most one block runs;
            // UnsubscribeEvents mirrors these blocks handler for handler.
            if (IsAura)
            {
                TacticalActorBase.TacticalLevel.ActorFactionChangedEvent += OnActorFactionChanged;
                TacticalActorBase.TacticalLevel.ActorMovedInNewTileEvent += OnActorMovedInNewTile;
            }
            if (IsProximity)
            {
                TacticalActorBase.TacticalLevel.ActorFactionChangedEvent += OnActorFactionChanged;
                TacticalActorBase.TacticalLevel.ActorMovedInNewTileEvent += OnActorMovedInNewTileForProximityChecks;
                TacticalActorBase.TacticalLevel.FactionKnowledgeChangedEvent += OnFactionKnowledgeChanged;
            }
        }

        public void UnsubscribeEvents()
        {
            if (IsAura)
            {
                TacticalActorBase.TacticalLevel.ActorFactionChangedEvent -= OnActorFactionChanged;
                TacticalActorBase.TacticalLevel.ActorMovedInNewTileEvent -= OnActorMovedInNewTile;
            }
            if (IsProximity)
            {
                TacticalActorBase.TacticalLevel.ActorFactionChangedEvent -= OnActorFactionChanged;
                TacticalActorBase.TacticalLevel.ActorMovedInNewTileEvent -= OnActorMovedInNewTileForProximityChecks;
                TacticalActorBase.TacticalLevel.FactionKnowledgeChangedEvent -= OnFactionKnowledgeChanged;
            }
        }
    }
}
