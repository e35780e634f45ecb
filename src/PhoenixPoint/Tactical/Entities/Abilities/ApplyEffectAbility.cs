/*
 * Applies one configured effect to targets through up to three triggers: manual activation, the
 * start of the actor's turn, or, for passive abilities set to apply on move, each time the actor
 * enters a new tile. Every path ends in ApplyEffect, which applies the def's EffectDef to each
 * EffectTarget with the actor as the source. GetEffectTargets decides whether those targets are
 * the actor itself or the ability's current targets. Damage previews reuse the same path by
 * attaching a predictor to the effect parameters.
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
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class ApplyEffectAbility : TacticalAbility, IEventfulAbility
    {
        public ApplyEffectAbilityDef ApplyEffectAbilityDef => this.Def<ApplyEffectAbilityDef>();
        public override bool HasValidTargets => GetTargets().Any();
        public override bool SimulatesDamage => ApplyEffectAbilityDef.SimulatesDamage;
        public override bool MultipleTargetSimulation => ApplyEffectAbilityDef.MultipleTargetSimulation;

        public override void AbilityAdded()
        {
            base.AbilityAdded();

            // Only passive abilities with ApplyOnMove subscribe. AbilityRemovingStart uses the
            // same test, so each subscription is paired with an unsubscription.
            if (!ApplyEffectAbilityDef.ApplyOnMove || ApplyEffectAbilityDef.Active) return;
            SubscribeEvents();
        }

        public override void AbilityRemovingStart()
        {
            base.AbilityRemovingStart();

            if (!ApplyEffectAbilityDef.ApplyOnMove || ApplyEffectAbilityDef.Active) return;
            UnsubscribeEvents();
        }

        private void OnActorMovedInNewTile(TacticalActorBase actor, Vector3 oldtilepos, Vector3 newtilepost)
        {
            // The event reports whichever actor moved; moves by any other actor are ignored.
            if (actor != TacticalActorBase)
            {
                return;
            }

            ApplyEffect(GetEffectTargets());
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            PlayAction(ApplyEffectCrt, parameter);
        }

        public override void Simulate(TacticalAbilityTarget target, DamagePredictor predictor)
        {
            ApplyEffect(GetEffectTargets(predictor));
        }

        private IEnumerator<NextUpdate> ApplyEffectCrt(PlayingAction action)
        {
            yield return Timing.Call(DoActionAnimation(true));
            // With ApplyToAllTargets off, only the target chosen for this action receives the
            // effect.
            if (ApplyEffectAbilityDef.ApplyToAllTargets)
            {
                ApplyEffect(GetEffectTargets());
            }
            else
            {
                ApplyEffect(Base.Global.AsEnumerable(((TacticalAbilityTarget)action.Param).ToEffectTarget()));
            }
            yield return Timing.Call(WaitForActionAnimationEnd());
        }

        public override void StartTurn()
        {
            base.StartTurn();
            // Skipped unless the def asks for start-of-turn application and the level reports that
            // a turn is playing.
            if (!ApplyEffectAbilityDef.ApplyOnStartTurn || !TacticalActorBase.TacticalLevel.TurnIsPlaying)
            {
                return;
            }

            if (HasValidTargets)
            {
                // HasValidTargets has found at least one target, so First has an element to take
                // when ApplyToAllTargets is off.
                ApplyEffect(ApplyEffectAbilityDef.ApplyToAllTargets ? GetEffectTargets() : GetEffectTargets().First().AsEnumerable());
            }
        }

        private IEnumerable<EffectTarget> GetEffectTargets(DamagePredictor predictor = null)
        {
            // Passive on-move abilities that do not apply to all targets affect only the acting
            // actor.
            if (ApplyEffectAbilityDef.ApplyOnMove && !ApplyEffectAbilityDef.Active && !ApplyEffectAbilityDef.ApplyToAllTargets)
            {
                yield return TacUtil.GetActorEffectTarget(TacticalActorBase);
            }
            else
            {
                foreach (TacticalAbilityTarget target in GetTargets())
                {
                    var effectTarget = target.ToEffectTarget();
                    // Damage-simulating effects get params carrying the predictor and
                    // ApplyImmediately. During real activation the predictor is null, but the
                    // params are still attached.
                    if (SimulatesDamage)
                    {
                        effectTarget.Param = new DamageEffect.Params
                        {
                            Predictor = predictor,
                            ApplyImmediately = true
                        };
                    }

                    yield return effectTarget;
                }
            }
        }

        private void ApplyEffect(IEnumerable<EffectTarget> targets)
        {
            foreach (EffectTarget effectTarget in targets)
            {
                Effect.Apply(Repo, ApplyEffectAbilityDef.EffectDef, effectTarget, TacticalActorBase);
            }
        }

        protected override bool TargetFilterPredicate(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, TacticalActorBase targetActor, Vector3 targetPosition)
        {
            // Check application conditions
            var ret = base.TargetFilterPredicate(targetData, sourceActor, sourcePosition, targetActor, targetPosition);
            // With the toggle off, the base result is returned unchanged. With it on, a target
            // must also pass the base filter and meet every application condition of the effect.
            if (!ApplyEffectAbilityDef.CheckApplicationConditions)
            {
                return ret;
            }

            if (!ret)
            {
                return false;
            }

            foreach (EffectConditionDef customCondition in ApplyEffectAbilityDef.EffectDef.ApplicationConditions)
            {
                if (!customCondition.ConditionMet(targetActor))
                {
                    return false;
                }
            }

            return true;
        }

        public void SubscribeEvents()
        {
            TacticalActorBase.TacticalLevel.ActorMovedInNewTileEvent += OnActorMovedInNewTile;
        }

        public void UnsubscribeEvents()
        {
            TacticalActor.TacticalLevel.ActorMovedInNewTileEvent -= OnActorMovedInNewTile;
        }
    }
}
