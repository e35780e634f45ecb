/*
 * Turns an effect target into a damage receiver and feeds it into a DamageAccumulation, which
 * gathers damage before it is applied. Per-hit options travel in a Params object attached to the
 * target. GetDamageReceiver resolves the receiver. OnApply reuses or creates the accumulation,
 * then adds the receiver through the overridable AddTarget, or adds a blocker when there is no
 * receiver. It applies the damage at once unless the params defer it. A DamagePredictor in the
 * params makes the whole path a simulation, with predicting receivers in place of real ones.
 */
using Base;
using Base.Defs;
using Base.Entities.Effects;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class DamageEffect : Effect
	{
		public class Params
		{
			public DamagePredictor Predictor;

			public DamageAccumulation DamageAccum;

			public Vector3 ImpactForce;

			public CastHit ImpactHit;

			public Vector3 DamageOrigin;

			public float AreaRadius;

			public float ExplosionImpactForce;

			public GameObject ObjectToSpawnOnExplosion;

			public GameObject CameraShake;

			public int DamageFalloffPerObstacle;

			public bool ApplyImmediately;

			public DamageTypeBaseEffectDef DamageTypeDef;

			public TacticalActorBase[] CharactersToIgnore;

			/// <summary>
			/// Copies all thirteen fields into a new Params. Reference fields such as DamageAccum
			/// and the CharactersToIgnore array are shared with the original, not duplicated.
			/// </summary>
			public static Params Clone(Params other)
			{
				return new Params
				{
					ApplyImmediately = other.ApplyImmediately,
					AreaRadius = other.AreaRadius,
					CameraShake = other.CameraShake,
					CharactersToIgnore = other.CharactersToIgnore,
					DamageAccum = other.DamageAccum,
					DamageFalloffPerObstacle = other.DamageFalloffPerObstacle,
					DamageOrigin = other.DamageOrigin,
					DamageTypeDef = other.DamageTypeDef,
					ExplosionImpactForce = other.ExplosionImpactForce,
					ImpactForce = other.ImpactForce,
					ImpactHit = other.ImpactHit,
					ObjectToSpawnOnExplosion = other.ObjectToSpawnOnExplosion,
					Predictor = other.Predictor
				};
			}
		}

		public DamageEffectDef DamageEffectDef => this.Def<DamageEffectDef>();

		public static DamagePredictor GetPredictor(EffectTarget target)
		{
			return target.GetParam<Params>()?.Predictor;
		}

		public static DamageAccumulation GetDamageAccumulation(EffectTarget target)
		{
			return target.GetParam<Params>()?.DamageAccum;
		}

		public override bool IsSimulation(EffectTarget target)
		{
			return GetPredictor(target) != null;
		}

		public static IDamageReceiver GetDamageReceiver(EffectTarget target)
		{
			// A target object that is already a receiver is used as is. Otherwise an IDamageable
			// is sought, first up the GameObject's parent chain and then on the object itself. It
			// then picks the receiver from the hit position and the forward direction of the
			// target rotation.
			IDamageReceiver result = target.Object as IDamageReceiver;
			if (result == null)
			{
				IDamageable damageable = ((!(target.GameObject != null)) ? null : target.GameObject.GetComponentInParent<IDamageable>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled));
				if (damageable == null && target.Object is IDamageable)
				{
					damageable = target.Object as IDamageable;
				}
				if (damageable != null)
				{
					result = damageable.GetDamageReceiverForHit(target.Position, target.Rotation * Vector3.forward);
				}
			}
			DamagePredictor predictor = GetPredictor(target);
			if (predictor != null)
			{
				result = predictor.GetPredictingReceiver(result);
			}
			return result;
		}

		protected override void OnApply(EffectTarget target)
		{
			object damageSource = Source ?? ((object)this);
			IDamageReceiver damageReceiver = GetDamageReceiver(target);
			Params @params = target.GetParam<Params>();
			DamageAccumulation damageAccumulation = @params?.DamageAccum;
			// Taking the accumulation from the params lets several applications that share one
			// Params add to a single pool. A newly created one is written back so later
			// applications with the same Params reuse it.
			if (damageAccumulation == null)
			{
				damageAccumulation = new DamageAccumulation(DamageEffectDef, damageSource, @params?.DamageTypeDef ?? DamageEffectDef.DamageTypeDef);
				if (@params != null)
				{
					@params.DamageAccum = damageAccumulation;
				}
			}
			if (damageReceiver != null)
			{
				Vector3 damageOrigin = @params?.DamageOrigin ?? Vector3.zero;
				Vector3 impactForce = @params?.ImpactForce ?? Vector3.zero;
				CastHit impactHit = @params?.ImpactHit ?? CastHit.Empty;
				AddTarget(target, damageAccumulation, damageReceiver, damageOrigin, impactForce, impactHit);
			}
			else
			{
				damageAccumulation.AddBlocker();
			}
			// Without params, damage is applied at once. Params whose ApplyImmediately is false,
			// the default, leave applying to the accumulation's owner, as ExplosionEffect does in
			// ApplicationComplete.
			if (@params == null || @params.ApplyImmediately)
			{
				damageAccumulation.ApplyAddedDamage();
			}
		}

		/// <summary>
		/// Subclasses override this to change which receivers are added; ElectrocutionDamageEffect
		/// fans one receiver out to every health slot.
		/// </summary>
		public virtual void AddTarget(EffectTarget target, DamageAccumulation accum, IDamageReceiver recv, Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit)
		{
			accum.AddTarget(recv, damageOrigin, impactForce, impactHit, GetPredictor(target));
		}
	}
}
