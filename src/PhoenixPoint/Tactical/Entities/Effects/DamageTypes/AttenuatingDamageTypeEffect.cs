/*
 * Spreads an area hit over one target per actor and scales each target's damage by its distance.
 * GetSingleTargets keeps each actor's receiver nearest the damage origin and gives it cloned
 * parameters. With range attenuation on, it also gives that target its own distance-scaled
 * DamageAccumulation. ApplyToSingleTarget runs the formula effect and merges each target's
 * accumulation into the multi target's. ApplicationComplete then applies the merged added damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using Base.UI;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    public class AttenuatingDamageTypeEffect : DamageTypeBaseEffect
    {
        public AttenuatingDamageTypeEffectDef AttenuatingDamageTypeEffectDef => this.Def<AttenuatingDamageTypeEffectDef>();

        public override void InitPayloadValues(EffectTarget target)
        {
            base.InitPayloadValues(target);
            // Copies the def's per-obstacle falloff into the target's damage parameters, after the
            // base class has filled in the payload-derived values.
            target.GetParam<DamageEffect.Params>().DamageFalloffPerObstacle = AttenuatingDamageTypeEffectDef.DamageFalloffPerObstacle;
        }

        /// <summary>
        /// Scales the payload's full damage against the dealer's max range; no obstacle count is
        /// passed, so obstacle falloff does not apply here.
        /// </summary>
        public DamageAccumulation CreateDamageAccumulationAtDistance(float distance, DamagePayload payload, object source)
        {
            float maxRange = DamageDealer.GetMaxRange();
            float damageForDistance = AttenuatingDamageTypeEffectDef.CalcDamageAtDistance(_payloadDamage, maxRange, distance);
            return CreateDamageAccumulation(payload, source, damageForDistance);
        }

        public override IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
        {
            // Single-target deliveries skip the per-actor spread and distance scaling entirely.
            if (IsSingleTarget())
            {
                yield return target;
                yield break;
            }
            TacticalActorBase[] characterToIgnore = target.GetParam<DamageEffect.Params>().CharactersToIgnore;
            // Keeps only receivers that belong to an actor whose actor is not in the ignore list.
            Func< EffectTarget, bool> predicate = delegate (EffectTarget singleTarget)
            {
                if ((singleTarget.Object as IDamageReceiver)?.GetActor() == null)
                {
                    return false;
                }
                if (characterToIgnore == null || characterToIgnore.Length == 0)
                {
                    return true;
                }
                TacticalActorBase actor = (singleTarget.Object as IDamageReceiver)?.GetActor();
                return actor == null || Array.IndexOf(characterToIgnore, actor) < 0;
            };
            Vector3 damageOrigin = target.GetParam<DamageEffect.Params>().DamageOrigin;
            // Sorting by aim-point distance before grouping by actor makes First pick each actor's
            // nearest receiver, because GroupBy keeps source order inside each group; e.g. an arm
            // at 3 units and a torso at 5 yield only the arm.
            IEnumerable<EffectTarget> targets = from g in (from x in base.GetSingleTargets(target)
                        where predicate(x)
                        orderby ((x.Object as IDamageReceiver).GetAimPoint().position - damageOrigin).magnitude
                        select x).GroupBy((EffectTarget a) => (a.Object as IDamageReceiver).GetActor())
                select g.First();
            foreach (EffectTarget ef in targets)
            {
                IDamageReceiver receiver = ef.Object as IDamageReceiver;
                Transform aimPoint = receiver.GetAimPoint();
                ef.GameObject = aimPoint.gameObject;
                // Each target's Param is replaced by a Clone of the multi target's, and the impact
                // point and accumulation below are set on that clone.
                DamageEffect.Params clonedParam = DamageEffect.Params.Clone((DamageEffect.Params)target.Param);
                ef.Param = clonedParam;
                Vector3 impactPointForReceiver = GetImpactPositionForReceiver(receiver);
                clonedParam.ImpactHit = new CastHit
                {
                    Point = impactPointForReceiver
                };
                if (AttenuatingDamageTypeEffectDef.AttenuatesWithRange && !_payload.KeywordFlow)
                {
                    // Measured from the damage origin to the impact point, which is the actor's
                    // position when UseActorPositionForDistanceChecks is set and the receiver has
                    // an actor, otherwise the aim point.
                    float magnitude = (clonedParam.DamageOrigin - clonedParam.ImpactHit.Point).magnitude;
                    clonedParam.DamageAccum = CreateDamageAccumulationAtDistance(magnitude, _payload, Source ?? this);
                }
                yield return ef;
            }
        }

        public override void ApplyToSingleTarget(EffectTarget multiTarget, EffectTarget singleTarget)
        {
            // Without a formula effect only the base custom effect runs; with one, area hits fold
            // each target's accumulation into the multi target's so ApplicationComplete can apply
            // them together.
            if (AttenuatingDamageTypeEffectDef.FormulaEffect)
            {
                Apply(AttenuatingDamageTypeEffectDef.FormulaEffect, singleTarget, Source ?? this);
                if (!IsSingleTarget())
                {
                    ((DamageEffect.Params)multiTarget.Param).DamageAccum.AddTargets(((DamageEffect.Params)singleTarget.Param).DamageAccum);
                }
            }
            base.ApplyToSingleTarget(multiTarget, singleTarget);
        }

        public override void ApplicationComplete(EffectTarget target)
        {
            // The merged added damage is applied only after the base completion steps have run.
            base.ApplicationComplete(target);
            (target.Param as DamageEffect.Params).DamageAccum.ApplyAddedDamage();
        }

        private Vector3 GetImpactPositionForReceiver(IDamageReceiver recv)
        {
            if (AttenuatingDamageTypeEffectDef.UseActorPositionForDistanceChecks && recv.GetActor() != null)
            {
                return recv.GetActor().Pos;
            }
            return recv.GetAimPoint().position;
        }
    }
}
