/*
 * Damages everything within a radius by tracing a line from the explosion centre to each damage
 * receiver found. The damage effect is applied to each collider the line hits, in order of
 * distance, until the damage is used up. ApplicationStart sets up the shared cast, its filters and
 * the overall accumulation. ApplyToSingleTarget handles one receiver and merges its results, and
 * ApplicationComplete applies them all together. A DamagePredictor in the params makes this a
 * simulation that spawns nothing.
 */
using Base;
using Base.Cameras;
using Base.Core;
using Base.Entities;
using Base.Entities.Effects;
using Base.Levels;
using Base.UI;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.Mist;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class ExplosionEffect : VolumeEffect
	{
		private DamageAccumulation _damageAccum;

		private PhysicsCast _cast;

		/// <summary>
		/// Set only when the source is an IDamageDealer and the params carry an accumulation;
		/// per-receiver accumulations and damage effects then come from it instead of the def.
		/// </summary>
		private DamagePayload _payload;

		private float _payloadDamage;

		public ExplosionEffectDef ExplosionEffectDef => this.Def<ExplosionEffectDef>();

		public DamageEffectDef DamageEffectDef => this.ExplosionEffectDef.DamageEffect;

		public override bool IsSimulation(EffectTarget target)
		{
			return DamageEffect.GetPredictor(target) != null;
		}

		protected override float GetRadius(EffectTarget target)
		{
			// With null params the lifted comparison is false, so missing params or a radius of 0
			// or less fall back to the def radius.
			if (!(target.GetParam<DamageEffect.Params>()?.AreaRadius > 0f))
			{
				return this.ExplosionEffectDef.Radius;
			}
			return target.GetParam<DamageEffect.Params>().AreaRadius;
		}

		protected override void SpawnObject(EffectTarget target)
		{
			if (IsSimulation(target))
			{
				return;
			}
			DamageEffect.Params @params = target.GetParam<DamageEffect.Params>();
			// A spawned object or camera shake from the params wins over the def's; the shake is
			// parented to the current virtual camera.
			GameObject spawnObject = ((@params?.ObjectToSpawnOnExplosion != null) ? @params.ObjectToSpawnOnExplosion : this.ExplosionEffectDef.ObjectToSpawn);
			if (spawnObject != null)
			{
				UnityEngine.Object.Instantiate(spawnObject, target.Position, target.Rotation);
			}
			GameObject cameraShake = ((@params?.CameraShake != null) ? @params.CameraShake : this.ExplosionEffectDef.CameraShake);
			if (cameraShake != null)
			{
				UnityEngine.Object.Instantiate(cameraShake, GameUtl.Game().GetComponent<CameraManager>().CurrentBehavior.VirtualCamera.transform);
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			if (IsSimulation(target))
			{
				base.OnApply(target);
				return;
			}
			BaseMap map = GameUtl.CurrentLevel().GetComponent<BaseMap>();
			// The lock covers every tactical actor on the map for the whole base application and
			// is released when the using block ends.
			using (new MultiForceTargetableLock(map.GetActors<TacticalActorBase>()))
			{
				base.OnApply(target);
			}
		}

		public override void ApplicationStart(EffectTarget target)
		{
			base.ApplicationStart(target);
			this._cast = new PhysicsCast();
			this._cast.LayerMask = (int)this.ExplosionEffectDef.LayerMask;
			this._cast.SingleResult = false;
			this._cast.SetOrderByDistance();
			Transform ignoredRoot = TacUtil.GetSourceOfType<Projectile>(this)?.transform;
			if (ignoredRoot == null)
			{
				ignoredRoot = TacUtil.GetSourceOfType<Breakable>(this)?.transform;
			}
			Func<CastResult, bool> ignoreSource = TacticalMap.IgnoreChildrenOf(ignoredRoot);
			DamagePredictor predictor = DamageEffect.GetPredictor(target);
			Func<CastResult, bool> castFilter;
			if (predictor != null)
			{
				TacticalActor shooter = predictor.Shooter;
				// In prediction a result passes only when all three checks hold: the shooter is
				// null or the visibility check allows it, the source check allows it, and the
				// predictor allows it.
				castFilter = delegate(CastResult r)
				{
					if (shooter == null || TacticalMap.IgnoreNonVisibleActors(shooter, r))
					{
						if (ignoreSource(r))
						{
							return predictor.IgnorePredicted(r);
						}
					}
					return false;
				};
			}
			else
			{
				castFilter = ignoreSource;
			}
			DamageEffect.Params @params = target.Param as DamageEffect.Params;
			// The ignore list is checked after the other filter, so a result must pass both.
			this._cast.FilterPredicate = ((@params != null && @params.CharactersToIgnore != null) ? ((Func<CastResult, bool>)delegate(CastResult r)
			{
				if (!castFilter(r))
				{
					return false;
				}
				TacticalActorBase[] characters = @params.CharactersToIgnore;
				return BaseMap.IgnoreActors(characters)(r);
			}) : castFilter);
			// A damage-dealing source whose params already carry an accumulation adds into that
			// accumulation; otherwise a new one is started from the def.
			if (Source is IDamageDealer damageDealer && DamageEffect.GetDamageAccumulation(target) != null)
			{
				this._payload = damageDealer.GetDamagePayload();
				this._payloadDamage = damageDealer.GetDamage();
				this._damageAccum = DamageEffect.GetDamageAccumulation(target);
			}
			else
			{
				this._damageAccum = new DamageAccumulation(this.DamageEffectDef, (object)this);
			}
		}

		public override void ApplicationComplete(EffectTarget target)
		{
			// Damage for all receivers is applied here in one step, because the per-collider
			// params built below leave ApplyImmediately false.
			this._damageAccum.ApplyAddedDamage();
			this._damageAccum.Amount = 0f;
		}

		public IEnumerable<IDamageReceiver> GetDamageReceivers(EffectTarget target)
		{
			bool ignoreObjects = DamageEffect.GetPredictor(target)?.IgnoreDamageToObjects ?? false;
			float radius = this.GetRadius(target);
			foreach (EffectTarget singleTarget in base.GetSingleTargets(target))
			{
				IDamageable damageable = singleTarget.GameObject.GetComponentInParent<IDamageable>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
				if (damageable == null || (ignoreObjects && damageable.GetDamageableType() == DamagebleType.Object))
				{
					continue;
				}
				IEnumerable<IDamageReceiver> receivers = damageable.GetDamageReceiversInSphere(target.Position, radius);
				foreach (IDamageReceiver receiver in receivers)
				{
					yield return receiver;
				}
			}
		}

		public override IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
		{
			// Distinct removes a receiver returned more than once for several colliders.
			IEnumerable<IDamageReceiver> damageReceivers = this.GetDamageReceivers(target).Distinct();
			foreach (IDamageReceiver damageReceiver in damageReceivers)
			{
				yield return new EffectTarget
				{
					Object = damageReceiver
				};
			}
		}

		public override void ApplyToSingleTarget(EffectTarget multiTarget, EffectTarget singleTarget)
		{
			// Each receiver starts a fresh accumulation and copies in every actor status
			// accumulation gathered so far.
			DamageAccumulation damageAccumulation = ((this._payload != null) ? new DamageAccumulation(this._payload, (Source ?? this), this._payloadDamage) : new DamageAccumulation(this.DamageEffectDef, (object)this));
			foreach (DamageAccumulation.TargetData allActorStatusAccumulation in this._damageAccum.GetAllActorStatusAccumulations())
			{
				damageAccumulation.AddGeneratedTarget(allActorStatusAccumulation, DamageAccumulation.AdditionMode.AlwaysAdd);
			}
			Vector3 position = ((IDamageReceiver)singleTarget.Object).GetAimPoint().position;
			Vector3 normalized = (position - multiTarget.Position).normalized;
			// The line ends 0.025 past the aim point along the blast direction; from a centre at
			// (0,0,0) to an aim point at (4,0,0) it ends at (4.025,0,0).
			this._cast.SetLine(multiTarget.Position, position + normalized * 0.025f);
			this._cast.Cast();
			this._cast.DrawRaycast(Color.red, Color.green, 3f);
			DamageEffect.Params param = multiTarget.GetParam<DamageEffect.Params>();
			Quaternion rotation = Quaternion.LookRotation(normalized);
			// Results are ordered by distance, so nearer colliders take damage first, and once no
			// damage remains the farther ones get none.
			foreach (CastResult result in this._cast.Results)
			{
				// Each collider hit gets its own target on the shared accumulation. The push runs
				// along the blast direction, using the params' ExplosionImpactForce if above 0 and
				// the def's ImpactForce otherwise.
				EffectTarget target = new EffectTarget
				{
					Object = result.Collider.gameObject,
					Position = result.Point,
					Rotation = rotation,
					Param = new DamageEffect.Params
					{
						Predictor = param?.Predictor,
						DamageAccum = damageAccumulation,
						ImpactHit = result.GetCastHit(),
						ImpactForce = normalized * ((param != null && param.ExplosionImpactForce > 0f) ? param.ExplosionImpactForce : this.ExplosionEffectDef.ImpactForce),
						DamageOrigin = multiTarget.Position
					}
				};
				if (this._payload != null)
				{
					Apply(Repo, this._payload.TryGetDamageEffectDef(), target, Source);
				}
				else
				{
					Apply(Repo, this.DamageEffectDef, target, this);
				}
				if (!damageAccumulation.HasRemainingDamage)
				{
					break;
				}
			}
			this._damageAccum.AddTargets(damageAccumulation);
		}
	}
}
