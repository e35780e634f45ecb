/*
 * Shared base for damage-type effects that read a damage payload from the effect's source and turn
 * it into targets. ApplicationStart loads payload and damage, fills the damage parameters and
 * ensures a DamageAccumulation exists. For area deliveries it also runs a sphere cast or a box
 * cast over a cone's bounds. GetSingleTargets passes a single target through or yields one per
 * distinct receiver from those casts. ApplicationComplete spawns the explosion object and camera
 * shake outside simulations.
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
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    public abstract class DamageTypeBaseEffect : MultiTargetEffect
    {
        /// <summary>
        /// Set by InitPayloadValues and read by every later step, so the other members depend on
        /// ApplicationStart having run.
        /// </summary>
        protected DamagePayload _payload;

        protected float _payloadDamage;

        /// <summary>
        /// Area casts built in ApplicationStart: the sphere cast for Sphere deliveries, the box
        /// cast and _cone for Cone; GetDamageReceivers reads their results.
        /// </summary>
        protected PhysicsCast _sphereCast;

        protected PhysicsCast _boxCast;

        protected Cone _cone;

        public DamageTypeBaseEffectDef DamageTypeEffectDef => this.Def<DamageTypeBaseEffectDef>();

        /// <summary>
        /// Null when the source is not an IDamageDealer; the payload, damage and weapon calls
        /// expect one.
        /// </summary>
        public IDamageDealer DamageDealer => Source as IDamageDealer;

        public TacticalActor GetSourceActor()
        {
            // An explicit cast, so a source actor that is not a TacticalActor throws.
            return (TacticalActor)TacUtil.GetSourceTacticalActorBase(Source);
        }

        private static DamagePredictor GetPredictor(EffectTarget target)
        {
            return target.GetParam<DamageEffect.Params>()?.Predictor;
        }

        public override bool IsSimulation(EffectTarget target)
        {
            return GetPredictor(target) != null;
        }

        protected Func<CastResult, bool> GetActorCastFilter(EffectTarget target, TacticalActorBase actor)
        {
            // Simulations also drop actors the given actor can't see; real applications drop only
            // the actor itself.
            if (IsSimulation(target))
            {
                return TacticalMap.IgnoreMeAndNonVisibleActors(actor);
            }
            return actor.TacticalPerceptionBase.IgnoreSelfFilter;
        }

        public static IDamageReceiver GetDamageReceiver(EffectTarget target)
        {
            IDamageReceiver damageReceiver = null;
            GameObject targetObject = target.GameObject;
            // ReferenceEquals checks only for a true null reference, bypassing Unity's overloaded
            // equality for destroyed objects.
            IDamageable damageable = ReferenceEquals(targetObject, null) ? null : UnityUtil.GetComponentInParent<IDamageable>(targetObject.transform, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
            if (damageable != null)
            {
                // The receiver is picked from the target's position and its facing, Rotation times
                // forward.
                damageReceiver = damageable.GetDamageReceiverForHit(target.Position, target.Rotation * Vector3.forward);
            }
            DamagePredictor predictor = GetPredictor(target);
            if (predictor != null)
            {
                // During prediction, the receiver found is swapped for the one the predictor
                // returns for it.
                damageReceiver = predictor.GetPredictingReceiver(damageReceiver);
            }
            return damageReceiver;
        }

        public virtual void InitPayloadValues(EffectTarget target)
        {
            _payload = DamageDealer.GetDamagePayload();
            _payloadDamage = DamageDealer.GetDamage();
            DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
            if (param != null)
            {
                // The parameters are filled only when the target carries DamageEffect.Params;
                // payload and damage are loaded either way.
                SetDamageParamsFromPayload(param, _payload);
            }
        }

        public virtual void SetDamageParamsFromPayload(DamageEffect.Params dmgParams, DamagePayload payload)
        {
            dmgParams.AreaRadius = payload.GetAreaRadiusByDeliveryType();
            dmgParams.ObjectToSpawnOnExplosion = payload.ObjectToSpawnOnExplosion;
            dmgParams.ExplosionImpactForce = payload.ExplosionImpactForce;
            dmgParams.CameraShake = payload.CameraShake;
            dmgParams.DamageTypeDef = DamageTypeEffectDef;
            // Cones start from the selected weapon's aim point, or the vision point with no
            // weapon; with no source actor the origin stays unchanged.
            if (payload.DamageDeliveryType == DamageDeliveryType.Cone)
            {
                TacticalActor sourceActor = GetSourceActor();
                if (!(sourceActor == null))
                {
                    Vector3 damageOrigin = ((sourceActor.Equipments.SelectedWeapon == null) ? sourceActor.VisionPoint : sourceActor.Equipments.SelectedWeapon.AimTransform.position);
                    dmgParams.DamageOrigin = damageOrigin;
                }
            }
        }

        protected DamageAccumulation CreateDamageAccumulation(DamagePayload payload, object source, float damage)
        {
            return new DamageAccumulation(payload, source, damage, useKeywords: true);
        }

        protected void AssignDamageAccumulationToTarget(EffectTarget target)
        {
            DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
            DamageAccumulation damageAccumulation = param?.DamageAccum;
            // An accumulation already on the parameters is kept; a new one carries the full
            // payload damage.
            if (damageAccumulation == null)
            {
                damageAccumulation = CreateDamageAccumulation(_payload, Source, _payloadDamage);
                if (param != null)
                {
                    param.DamageAccum = damageAccumulation;
                }
            }
        }

        public float GetRadius(EffectTarget target)
        {
            return target.GetParam<DamageEffect.Params>().AreaRadius;
        }

        protected bool IsSingleTarget()
        {
            // True for DirectLine, Parabola and the enum's default value; false for the other
            // deliveries, such as Sphere and Cone, which use the area casts.
            if (_payload.DamageDeliveryType != DamageDeliveryType.DirectLine && _payload.DamageDeliveryType != default(DamageDeliveryType))
            {
                return _payload.DamageDeliveryType == DamageDeliveryType.Parabola;
            }
            return true;
        }

        public IEnumerable<IDamageReceiver> GetDamageReceivers(EffectTarget target, DamageDeliveryType deliveryType)
        {
            // A predictor can ask for object damage to be skipped; without one, objects are
            // included.
            bool ignoreObjects = GetPredictor(target)?.IgnoreDamageToObjects ?? false;
            // Any delivery other than Sphere reads the box cast results.
            List<CastResult> castResults = ((deliveryType == DamageDeliveryType.Sphere) ? _sphereCast.Results : _boxCast.Results);
            foreach (CastResult castResult in castResults)
            {
                IDamageable damageable = UnityUtil.GetComponentInParent<IDamageable>(castResult.Collider, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
                if (damageable == null || (ignoreObjects && damageable.GetDamageableType() == DamagebleType.Object))
                {
                    continue;
                }
                // Origin and direction come from the sphere center for Sphere deliveries and from
                // the cone tip otherwise; e.g. a collider 4 units east of the center gives
                // direction (1,0,0).
                Vector3 hitDirection = ((deliveryType == DamageDeliveryType.Sphere) ? (castResult.Collider.gameObject.transform.position - target.Position).normalized : (castResult.Collider.gameObject.transform.position - _cone.Tip).normalized);
                Vector3 origin = ((deliveryType == DamageDeliveryType.Sphere) ? target.Position : _cone.Tip);
                IDamageReceiver damageReceiverForHit = damageable.GetDamageReceiverForHit(origin, hitDirection);
                if (damageReceiverForHit != null)
                {
                    if (deliveryType == DamageDeliveryType.Cone)
                    {
                        // The box cast covers the cone's whole bounding box, so each cone receiver
                        // must also have its aim point inside the cone itself.
                        if (_cone.Contains(damageReceiverForHit.GetAimPoint().position))
                        {
                            yield return damageReceiverForHit;
                        }
                    }
                    else
                    {
                        yield return damageReceiverForHit;
                    }
                }
            }
        }

        public override IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
        {
            if (IsSingleTarget())
            {
                yield return target;
                yield break;
            }
            // Distinct removes repeated receivers, such as one reached through several colliders.
            foreach (IDamageReceiver e in GetDamageReceivers(target, _payload.DamageDeliveryType).Distinct())
            {
                yield return new EffectTarget
                {
                    Object = e
                };
            }
        }

        public override void ApplicationStart(EffectTarget target)
        {
            base.ApplicationStart(target);
            // Order matters: the payload is loaded before anything reads it, and the accumulation
            // is attached before any target is produced.
            InitPayloadValues(target);
            AssignDamageAccumulationToTarget(target);
            if (IsSingleTarget())
            {
                return;
            }
            if (_payload.DamageDeliveryType == DamageDeliveryType.Sphere)
            {
                // The sphere is centred on the target with the area radius InitPayloadValues wrote
                // into the parameters.
                _sphereCast = new PhysicsCast
                {
                    LayerMask = DamageTypeEffectDef.LayerMask,
                    SingleResult = false,
                    Sphere = new Sphere(target.Position, GetRadius(target))
                };
                _sphereCast.Cast();
                return;
            }
            if (_payload.DamageDeliveryType == DamageDeliveryType.Cone)
            {
                TacticalActor sourceActor = GetSourceActor();
                Weapon weapon = DamageDealer.TryGetWeapon();
                // The cone starts at the shooter's shot origin and extends Range units toward the
                // target, so Range 10 gives Height 10 whatever the target's distance; a target at
                // the tip gives a zero direction and Height 0.
                Vector3 tip = sourceActor.TacticalPerception.GetShotOrigin(weapon, sourceActor.Pos, new TacticalAbilityTarget(target.Position));
                Vector3 coneForward = (target.Position - tip).normalized;
                Vector3 coneEnd = tip + coneForward * _payload.Range;
                _cone = new Cone
                {
                    Tip = tip,
                    Forward = coneForward,
                    Height = (coneEnd - tip).magnitude,
                    Radius = _payload.ConeRadius
                };
                Bounds coneBounds = _cone.GetAABB();
                // The box is the cone's axis-aligned bounds with no rotation, filtered to skip the
                // source actor.
                _boxCast = new PhysicsCast
                {
                    LayerMask = DamageTypeEffectDef.LayerMask,
                    SingleResult = false,
                    Ray = new Ray(coneBounds.center, Vector3.zero),
                    Box = new Box(new AABB(-coneBounds.extents, coneBounds.extents), Quaternion.identity),
                    FilterPredicate = GetActorCastFilter(target, GetSourceActor())
                };
                _boxCast.Cast();
            }
        }

        public override void ApplyToSingleTarget(EffectTarget multiTarget, EffectTarget singleTarget)
        {
            // At this level a single target only receives the payload's optional custom effect.
            if (_payload.CustomEffect != null)
            {
                Apply(_payload.CustomEffect, singleTarget, Source ?? this);
            }
        }

        public override void ApplicationComplete(EffectTarget target)
        {
            base.ApplicationComplete(target);
            // Simulations and targets without damage parameters spawn no explosion object and no
            // camera shake.
            if (IsSimulation(target))
            {
                return;
            }
            DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
            if (param == null)
            {
                return;
            }
            if (param.ObjectToSpawnOnExplosion != null)
            {
                UnityEngine.Object.Instantiate(param.ObjectToSpawnOnExplosion, target.Position, target.Rotation);
            }
            if (DamageTypeEffectDef.HasCameraShake && param.CameraShake != null)
            {
                CameraManager cameraManager = GameUtl.Game().GetComponent<CameraManager>();
                // The shake is spawned under the current virtual camera's transform so it moves
                // with that camera.
                Transform parent = cameraManager.CurrentBehavior.VirtualCamera.transform;
                UnityEngine.Object.Instantiate(param.CameraShake, parent);
            }
        }
    }
}
