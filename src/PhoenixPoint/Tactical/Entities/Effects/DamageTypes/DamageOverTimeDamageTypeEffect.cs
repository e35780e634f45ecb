/*
 * Applies a damage-over-time status by tracing a line from the area center or cone tip to each
 * candidate and treating every line hit as a target. ApplicationStart builds that cast and its
 * filters once per application. ApplyToSingleTarget casts it for each candidate and creates a
 * target per accepted hit, sharing the multi target's accumulation and predictor.
 * ApplyFormulaEffect turns damage minus unpierced armour into status points. It records them as a
 * prediction, a keyword-flow hit or a status application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using Base.UI;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    public class DamageOverTimeDamageTypeEffect : DamageTypeBaseEffect
    {
        /// <summary>
        /// Line cast reused for every candidate in one application; rebuilt in ApplicationStart,
        /// with its line set before each Sphere or Cone cast.
        /// </summary>
        private PhysicsCast _cast;

        /// <summary>
        /// Receivers already hit in this application; created, and read, only when
        /// AffectTargetOnlyOncePerApplication is set.
        /// </summary>
        private HashSet<IDamageReceiver> _affectedTargets;

        public DamageOverTimeDamageTypeEffectDef DamageOverTimeDamageTypeEffectDef => this.Def<DamageOverTimeDamageTypeEffectDef>();

        private static DamagePredictor GetPredictor(EffectTarget target)
        {
            return target.GetParam<DamageEffect.Params>()?.Predictor;
        }

        /// <summary>
        /// A predictor on the parameters marks the application as a simulation, which
        /// ApplyFormulaEffect handles on its own path.
        /// </summary>
        public override bool IsSimulation(EffectTarget target)
        {
            return GetPredictor(target) != null;
        }

        public override void ApplicationStart(EffectTarget target)
        {
            // The base start must run first because it loads _payload, which the cast settings
            // below read.
            base.ApplicationStart(target);
            if (DamageOverTimeDamageTypeEffectDef.AffectTargetOnlyOncePerApplication)
            {
                _affectedTargets = new HashSet<IDamageReceiver>();
            }
            // SingleResult follows the payload's StopOnFirstHit, and results are ordered by
            // distance so hits are handled from the line start outward.
            _cast = new PhysicsCast
            {
                LayerMask = UnityLayers.BlockingAll | UnityLayers.Characters,
                SingleResult = _payload.StopOnFirstHit
            };
            _cast.SetOrderByDistance();
            Transform projectileTransform = TacUtil.GetSourceOfType<Projectile>(this)?.transform;
            Func<CastResult, bool> ignoreProjectileSource = TacticalMap.IgnoreChildrenOf(projectileTransform);
            Func<CastResult, bool> ignoreSourceActor = null;
            // Only cone deliveries add the source-actor filter; for other deliveries that term
            // always passes.
            if (_payload.DamageDeliveryType == DamageDeliveryType.Cone)
            {
                ignoreSourceActor = GetActorCastFilter(target, GetSourceActor());
            }
            Func<CastResult, bool> ignorePassedActorsPredicate = (CastResult r) => true;
            DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
            if (param.CharactersToIgnore != null)
            {
                ignorePassedActorsPredicate = BaseMap.IgnoreActors(param.CharactersToIgnore);
            }
            DamagePredictor predictor = GetPredictor(target);
            // A result is kept only if every filter passes; in a simulation the predictor may also
            // drop it.
            if (predictor != null)
            {
                _cast.FilterPredicate = (CastResult r) => ignoreProjectileSource(r) && predictor.IgnorePredicted(r) && ignorePassedActorsPredicate(r) && ((ignoreSourceActor != null) ? ignoreSourceActor(r) : true);
            }
            else
            {
                _cast.FilterPredicate = (CastResult r) => ignoreProjectileSource(r) && ignorePassedActorsPredicate(r) && ((ignoreSourceActor != null) ? ignoreSourceActor(r) : true);
            }
        }

        public override void ApplyToSingleTarget(EffectTarget multiTarget, EffectTarget singleTarget)
        {
            // Without a status formula effect nothing runs at all, not even the custom or reaction
            // effects.
            if (DamageOverTimeDamageTypeEffectDef.GetStatusFormulaEffect() == null)
            {
                return;
            }
            if (!(singleTarget.Object is IDamageReceiver damageReceiver))
            {
                // A target that is not itself a receiver is resolved from its GameObject and
                // applied directly, with no line cast.
                IDamageReceiver resolvedReceiver = GetDamageReceiver(singleTarget);
                if (resolvedReceiver == null)
                {
                    string targetName = "something";
                    if (singleTarget.GameObject)
                    {
                        targetName = singleTarget.GameObject.name;
                    }
                    Debug.Log(DamageOverTimeDamageTypeEffectDef.name + " is trying tp apply damage to " + targetName + ", which is not IDamageReceiver", singleTarget.GameObject);
                }
                else
                {
                    singleTarget.Object = resolvedReceiver;
                    ApplyFormulaEffect(multiTarget, singleTarget);
                }
            }
            else
            {
                // The line runs from the sphere center or the cone tip to the receiver's aim
                // point.
                if (_payload.DamageDeliveryType == DamageDeliveryType.Sphere)
                {
                    _cast.SetLine(multiTarget.Position, damageReceiver.GetAimPoint().position);
                }
                else if (_payload.DamageDeliveryType == DamageDeliveryType.Cone)
                {
                    _cast.SetLine(_cone.Tip, damageReceiver.GetAimPoint().position);
                }
                _cast.Cast();
                _cast.DrawRaycast(Color.red, Color.green, 3f);
                DamageEffect.Params param = multiTarget.GetParam<DamageEffect.Params>();
                Vector3 castDirection = _cast.Ray.direction.normalized;
                Quaternion rotation = Quaternion.LookRotation(castDirection);
                using (List<CastResult>.Enumerator enumerator = _cast.Results.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        CastResult castResult = enumerator.Current;
                        IDamageReceiver hitReceiver = null;
                        // Each hit collider is mapped to the IDamageable in its parents, which
                        // picks the receiver struck from the ray origin along the cast direction.
                        IDamageable damageable = UnityUtil.GetComponentInParent<IDamageable>(castResult.Collider, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
                        if (castResult.Collider.gameObject != null && damageable != null)
                        {
                            hitReceiver = damageable.GetDamageReceiverForHit(_cast.Ray.origin, castDirection);
                        }
                        // Skips hits with no receiver or actor, receivers already hit under the
                        // once-only option (HashSet.Add returns false on a duplicate), and
                        // receivers a subclass discards. Add runs before the discard check, so
                        // discarded receivers are recorded too.
                        if (hitReceiver == null || hitReceiver.GetActor() == null || (DamageOverTimeDamageTypeEffectDef.AffectTargetOnlyOncePerApplication && !_affectedTargets.Add(hitReceiver)) || ShouldDiscardDamageReceiver(hitReceiver))
                        {
                            continue;
                        }
                        // The new target shares DamageAccum and Predictor with the multi target,
                        // so every hit along the line feeds the same record; its impact force
                        // points along the cast, scaled by the explosion force.
                        EffectTarget hitTarget = new EffectTarget
                        {
                            Object = hitReceiver,
                            Position = castResult.Point,
                            Rotation = rotation,
                            Param = new DamageEffect.Params
                            {
                                DamageAccum = param.DamageAccum,
                                Predictor = param.Predictor,
                                ImpactHit = castResult.GetCastHit(),
                                ImpactForce = castDirection * param.ExplosionImpactForce,
                                DamageOrigin = multiTarget.Position
                            }
                        };
                        ApplyFormulaEffect(multiTarget, hitTarget);
                    }
                }
            }
        }

        protected virtual bool ShouldDiscardDamageReceiver(IDamageReceiver receiver)
        {
            return false;
        }

        private void ApplyFormulaEffect(EffectTarget multiTarget, EffectTarget singleTarget)
        {
            float remainingArmor = 0f;
            IDamageReceiver damageReceiver = DamageEffect.GetDamageReceiver(singleTarget);
            // Object-type receivers get no status when AffectsObjects is off, and the method
            // returns before the custom and reaction effects.
            if (damageReceiver.GetApplicationType() == DamageApplicationType.Object && !DamageOverTimeDamageTypeEffectDef.AffectsObjects)
            {
                damageReceiver.GetHealth().Subtract(0f);
                return;
            }
            // Armour counts only with HasArmourPierce set; otherwise remainingArmor stays 0 and
            // the full damage becomes status points.
            if (damageReceiver?.GetArmor() != null && DamageOverTimeDamageTypeEffectDef.HasArmourPierce)
            {
                remainingArmor = Mathf.Max(0f, (float)damageReceiver.GetArmor().Value - _payload.GenerateArmourPiercingAmount());
            }
            // E.g. damage 10, armour 6 and piercing 4 leave 2 armour, giving 8 points; armour 10
            // with piercing 0 gives 0, so no status is added.
            int statusPoints = Mathf.RoundToInt(DamageDealer.GetDamage() - remainingArmor);
            DamageAccumulation damageAccum = singleTarget.GetParam<DamageEffect.Params>().DamageAccum;
            DamageEffect.Params param = singleTarget.GetParam<DamageEffect.Params>();
            TacStatusEffectDef statusFormulaEffect = DamageOverTimeDamageTypeEffectDef.GetStatusFormulaEffect();
            if (statusPoints > 0)
            {
                // A simulation adds one damage-effect target per status point. It adds the status
                // to the accumulation only when the target's result does not already list it, so
                // repeated hits don't stack the predicted status.
                if (IsSimulation(singleTarget) && statusFormulaEffect.GetDamageEffectDef() != null)
                {
                    DamageEffect damageEffect = Repo.Instantiate<DamageEffect>(statusFormulaEffect.GetDamageEffectDef());
                    damageEffect.Source = Source;
                    for (int i = 0; i < statusPoints; i++)
                    {
                        damageEffect.AddTarget(singleTarget, damageAccum, damageReceiver, param.DamageOrigin, param.ImpactForce, param.ImpactHit);
                    }
                    DamageAccumulation.TargetData targetData = damageAccum.GetTargetData(damageReceiver);
                    if (targetData?.DamageResult.ApplyStatuses == null || targetData.DamageResult.ApplyStatuses.All((StatusApplication s) => s.StatusDef != statusFormulaEffect.StatusDef))
                    {
                        damageAccum.AddTargetStatus(damageReceiver, statusFormulaEffect.StatusDef, statusPoints, targetData, Source ?? this);
                    }
                }
                else if (_payload.KeywordFlow)
                {
                    damageAccum.AddTarget(damageReceiver, param.DamageOrigin, param.ImpactForce, param.ImpactHit, GetPredictor(multiTarget));
                }
                else if (statusPoints > 0)
                {
                    damageAccum.AddTargetStatus(damageReceiver, statusFormulaEffect.StatusDef, statusPoints, null, Source ?? this);
                }
            }
            // The custom payload effect and the reaction effect run even when no status points
            // were produced.
            base.ApplyToSingleTarget(multiTarget, singleTarget);
            if (DamageOverTimeDamageTypeEffectDef.EnemyReactionEffect != null)
            {
                Apply(DamageOverTimeDamageTypeEffectDef.EnemyReactionEffect, singleTarget, Source ?? this);
            }
        }
    }
}
