/*
 * Puts a chosen actor under the caster's control. TargetFilterPredicate passes targets with a
 * status component that clear the base filter, the mind control status's application conditions
 * and an optional will point comparison. The coroutine turns the target toward the caster, then
 * boards it through EnterVehicleAbility or plays the caster's animation. It applies the status
 * and, with upkeep, charges will points or applies a penalty and ends early. Before ending, it
 * waits for the target, the caster's animation and the camera.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class MindControlAbility : TacticalAbility
    {
        public MindControlAbilityDef MindControlAbilityDef
        {
            get { return (MindControlAbilityDef)this.BaseDef; }
        }

        public override bool HasValidTargets
        {
            get { return GetTargets().Any(); }
        }

        /// <summary>
        /// A target passes only with a status component, the base filter passed and every
        /// application condition of the mind control status met.
        /// </summary>
        protected override bool TargetFilterPredicate(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, TacticalActorBase targetActor, Vector3 targetPosition)
        {
            if (targetActor.Status == null)
            {
                return false;
            }
            if(!base.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetPosition))
            {
                return false;
            }
            foreach (EffectConditionDef effectConditionDef in this.MindControlAbilityDef.MindControlStatusDef.ApplicationConditions)
            {
                if (!effectConditionDef.ConditionMet(targetActor))
                {
                    return false;
                }
            }

            // Targets that aren't TacticalActor skip this check. A target with more will points
            // than the caster is rejected; equal values pass, so 10 against 10 is allowed.
            if (this.MindControlAbilityDef.CheckAgainstTargetWillPoints && targetActor is TacticalActor)
            {
                if ((float)((TacticalActor)targetActor).CharacterStats.WillPoints > (float)this.TacticalActor.CharacterStats.WillPoints)
                {
                    return false;
                }
            }

            return true;
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            PlayAction(MindControlCrt, parameter);
        }

        private IEnumerator<NextUpdate> MindControlCrt(PlayingAction action)
        {
            TacticalAbilityTarget abilityTarget = (TacticalAbilityTarget)action.Param;
            TacticalActor other = (TacticalActor)((TacticalAbilityTarget)action.Param).Actor;
            TacticalActor targetActor = (TacticalActor)abilityTarget.Actor;
            Vector3 toCaster = this.TacticalActor.Pos - targetActor.Pos;
            yield return this.TacticalActor.Timing.Call(targetActor.TacticalNav.Face(toCaster, false), null);
            // The caster does not act until camera blending has finished.
            while (this.TacticalActor.CameraDirector.LockedByBlending)
            {
                yield return NextUpdate.NextFrame;
            }
            // Attaching needs EnterVehicleAbility on the caster; without it an error is logged and
            // the coroutine ends before any status is applied.
            if (this.MindControlAbilityDef.AttachToTarget)
            {
                EnterVehicleAbility enterVehicleAb = this.TacticalActor.GetAbility<EnterVehicleAbility>();
                if (enterVehicleAb == null)
                {
                    Debug.LogError(this.TacticalActor.name + " does not have " + typeof(EnterVehicleAbility).Name + " ability", this.TacticalActor);
                    yield break;
                }
                yield return this.TacticalActor.Timing.Call(enterVehicleAb.EnterVehicleCrt(abilityTarget), null);
            }
            else
            {
                // When the caster targets itself, it keeps its current forward direction, because
                // the difference of equal positions would be zero.
                Vector3 faceDir = (other == this.TacticalActor) ? this.TacticalActor.transform.forward : other.Pos - this.TacticalActor.Pos;
                yield return Timing.Call(this.TacticalActor.TacticalNav.Face(faceDir, false), null);
                yield return this.TacticalActor.Timing.Call(DoActionAnimation(true), null);
            }
            MindControlStatus mindControlStatus = targetActor.Status.ApplyStatus<MindControlStatus>(this.MindControlAbilityDef.MindControlStatusDef, this.TacticalActor);
            // With upkeep, the status is given WillPointCost as its cost. If control breaks at
            // once, the caster loses the target's will points times FailureToControlPenalty,
            // rounded by Mathf.Round: 14 × 0.25 = 3.5 rounds to 4, while 10 × 0.25 = 2.5 rounds to
            // the even 2.
            if (this.MindControlAbilityDef.HasWillPointsUpkeep)
            {
                mindControlStatus.SetUpkeepCost(WillPointCost);
                float targetWillPoint = (float)targetActor.CharacterStats.WillPoints;
                if (mindControlStatus.WillBreakControl(false))
                {
                    float penalty = Mathf.Round(targetWillPoint * this.MindControlAbilityDef.FailureToControlPenalty);
                    this.TacticalActor.CharacterStats.WillPoints.Subtract(penalty);
                    this.TacticalActor.PlayReactionAnimation("MindControl", default(DamageResult));
                    yield return this.TacticalActor.Timing.Call(WaitForActionAnimationEnd(), null);
                    yield break;
                }
                // On success the caster pays the target's will points minus WillPointCost: a
                // target with 12 and a cost of 3 subtracts 9.
                this.TacticalActor.CharacterStats.WillPoints.Subtract(targetWillPoint - WillPointCost);
                targetActor.RestartAbilities();
            }
            // Raises the end effect on the caster and the shared Facehugged sound on the target.
            if (this.MindControlAbilityDef.EndEffect)
            {
                TacActorEventusComponent eventusComponent =
                    this.TacticalActor.GetComponent<TacActorEventusComponent>();
                eventusComponent.RaiseEvent(this.MindControlAbilityDef.EndEffect);
                SharedTacticalSoundEventsDef soundEventsDef = SharedData.GetSharedDataFromGame().SharedSoundEvents;
                targetActor.TacActorEventusComponent.RaiseEvent(soundEventsDef.Facehugged);
            }
            targetActor.PlayReactionAnimation("MindControl", default(DamageResult));
            // Waits for the target's own executing abilities to finish.
            while (targetActor.HasExecutingAbility())
            {
                yield return NextUpdate.NextFrame;
            }
            // Only the non-attaching branch started the caster's action animation, so only it
            // waits for that animation to end.
            if (!this.MindControlAbilityDef.AttachToTarget)
            {
                yield return this.TacticalActor.Timing.Call(WaitForActionAnimationEnd(), null);
            }
            while (this.TacticalActor.CameraDirector.Busy)
            {
                yield return NextUpdate.NextFrame;
            }
            yield break;
        }
    }
}
