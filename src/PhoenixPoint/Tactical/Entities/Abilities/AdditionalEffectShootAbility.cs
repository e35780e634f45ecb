/*
 * Extends the normal shot with one extra effect, applied at a moment chosen in the def: before the
 * shot, at the animation's shot event, after the shot, or both before and after. Shoot wraps the
 * base shot coroutine and calls ApplyAdditionalEffectToTarget around it. That method resolves the
 * effect's target and source from the def settings and applies the configured EffectDef through
 * the repo.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class AdditionalEffectShootAbility : ShootAbility
    {
        public AdditionalEffectShootAbilityDef AdditionalEffectShootAbilityDef => this.Def<AdditionalEffectShootAbilityDef>();

        protected override IEnumerator<NextUpdate> Shoot(PlayingAction action)
        {
            var target = (TacticalAbilityTarget) action.Param;

            // An unrecognised moment logs an error but still fires the shot, just without the
            // extra effect.
            switch (AdditionalEffectShootAbilityDef.EffectApplicationMoment)
            {
                case AdditionalEffectApplicationMoment.BeforeShot:
                    ApplyAdditionalEffectToTarget(target);
                    yield return Timing.Call(base.Shoot(action));
                    break;
                case AdditionalEffectApplicationMoment.ShootShotEvent:
                    // Started as a separate coroutine rather than awaited, so waiting for the
                    // animation event runs alongside the base shot instead of delaying it.
                    Timing.Start(ApplyAtShootShotEvent(target));
                    yield return Timing.Call(base.Shoot(action));
                    break;
                case AdditionalEffectApplicationMoment.AfterShot:
                    yield return Timing.Call(base.Shoot(action));
                    ApplyAdditionalEffectToTarget(target);
                    break;
                // In this case the effect is applied twice per shot, once on each side of it, to
                // the same effect target.
                case AdditionalEffectApplicationMoment.BeforeAndAfterShot:
                    ApplyAdditionalEffectToTarget(target);
                    yield return Timing.Call(base.Shoot(action));
                    ApplyAdditionalEffectToTarget(target);
                    break;
                default:
                    Debug.LogError("Invalid AdditionalEffect application moment! No effect applied!", TacticalActor);
                    yield return Timing.Call(base.Shoot(action));
                    break;
            }
        }

        private IEnumerator<NextUpdate> ApplyAtShootShotEvent(TacticalAbilityTarget target)
        {
            // The effect is applied only after this wait for the ShootShot animation event
            // returns, which ties it to the firing moment of the animation.
            yield return Timing.Call(AnimEvents.WaitForEvent("ShootShot", 10f));
            ApplyAdditionalEffectToTarget(target);
        }

        private void ApplyAdditionalEffectToTarget(TacticalAbilityTarget target)
        {
            var effectTarget = GetEffectTarget(target);
            var effectSource = GetEffectSource();

            Effect.Apply(Repo, AdditionalEffectShootAbilityDef.AdditionalEffectDef, effectTarget, effectSource);
        }

        /// <summary>
        /// Self wraps the shooting actor in a new target, and ShootTarget reuses the shot's own
        /// target. Any other value throws NotSupportedException.
        /// </summary>
        private EffectTarget GetEffectTarget(TacticalAbilityTarget target)
        {
            switch (AdditionalEffectShootAbilityDef.EffectTarget)
            {
                case AdditionalEffectTarget.Self:
                    return new TacticalAbilityTarget(TacticalActorBase).ToEffectTarget();
                case AdditionalEffectTarget.ShootTarget:
                    return target.ToEffectTarget();
                default:
                    throw new NotSupportedException("Unsupported AdditionalEffectTarget!");
            }
        }

        /// <summary>
        /// Chooses the object handed to Effect.Apply as the effect's source: the ability's Source,
        /// the ability itself, the actor's currently selected weapon, or the acting actor. Any
        /// other value throws NotSupportedException.
        /// </summary>
        private object GetEffectSource()
        {
            switch (AdditionalEffectShootAbilityDef.EffectSource)
            {
                case AdditionalEffectSource.AbilitySource:
                    return Source;
                case AdditionalEffectSource.ThisAbility:
                    return this;
                case AdditionalEffectSource.SelectedWeapon:
                    return TacticalActor.Equipments.SelectedWeapon;
                case AdditionalEffectSource.ActorExecutingAbility:
                    return TacticalActorBase;
                default:
                    throw new NotSupportedException("Unsupported AdditionalEffectSource!");
            }
        }
    } 
}
