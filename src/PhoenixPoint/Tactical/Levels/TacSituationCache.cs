/*
 * Memoises damage predictions for the current tactical situation. Entries are keyed by
 * PredictionCacheKey and hold either a single DamagePrediction or a list of them. The whole cache
 * is cleared whenever an ability that mutates game state starts activating. A cache hit does not
 * skip simulation: the stored prediction is passed back into the predictor so that new runs build
 * on it, and the entry is then replaced. The constructor subscribes to the level event, and Done
 * must be called to clear the cache and unsubscribe.
 */
using System.Collections.Generic;
using Base;
using Base.AI.Defs;
using Base.Core;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels.Destruction;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	public class TacSituationCache
	{
		public TacticalLevelController TacLevel;

		/// <summary>
		/// Values are DamagePrediction for the single-target methods and
		/// List&lt;DamagePrediction&gt; for GetPredictionForAffectedActors.
		/// </summary>
		public Dictionary<object, object> Cache = new Dictionary<object, object>();

		public TacSituationCache(TacticalLevelController level)
		{
			this.TacLevel = level;
			this.TacLevel.AbilityActivatingEvent += new TacticalLevelController.AbilityEventHandler(this.OnAbilityExecuting);
		}

		public void Done()
		{
			this.Invalidate();
			this.TacLevel.AbilityActivatingEvent -= new TacticalLevelController.AbilityEventHandler(this.OnAbilityExecuting);
		}

		/// <summary>
		/// Abilities that do not mutate game state leave the cached predictions in place.
		/// </summary>
		private void OnAbilityExecuting(TacticalAbility ability, object param)
		{
			if (ability.MutatesGameState)
			{
				this.Invalidate();
			}
		}

		public void Invalidate()
		{
			this.Cache.Clear();
		}

		/// <summary>
		/// result is assigned only inside the Simulate callback, and only when the predictor
		/// tracked the target's item. Otherwise it stays null, and that null is what gets cached.
		/// </summary>
		public DamagePrediction GetPredictionForObject(Weapon weapon, Vector3 shooterPosition, TacticalAbilityTarget target, bool simulation, float projectilesSpreadMultiplier, int simulations = -1)
		{
			PredictionCacheKey key = new PredictionCacheKey
			{
				Weapon = weapon,
				ShooterPos = shooterPosition,
				Target = target,
				SimulationMode = simulation,
				ProjectilesSpreadMultiplier = projectilesSpreadMultiplier
			};
			DamagePrediction result = null;
			DamagePredictor predictor = new DamagePredictor(weapon, projectilesSpreadMultiplier, shooterPosition, target, false);
			object cached;
			if (!this.Cache.TryGetValue(key, out cached))
			{
				predictor.Simulate(delegate
				{
					DamageTracker damageTracker;
					if (predictor.PredictedObjects.TryGetValue(target.TacticalItem, out damageTracker))
					{
						result = predictor.ExtractPredictionFromPart(new DamagePrediction(), damageTracker, this.TacLevel.View.DamageSimulationsLimit);
					}
				}, simulation, this.TacLevel.View.ProjectileSimulationsPerFrame, this.TacLevel.View.MillisecondsForSimulationsPerFrame, simulations);
				this.Cache.Add(key, result);
			}
			else
			{
				result = (DamagePrediction)cached;
				// On a hit, the cached prediction is handed to ExtractPredictionFromPart so that
				// fresh simulation results are combined with it.
				predictor.Simulate(delegate
				{
					DamageTracker damageTracker;
					if (predictor.PredictedObjects.TryGetValue(target.TacticalItem, out damageTracker))
					{
						result = predictor.ExtractPredictionFromPart(result, damageTracker, this.TacLevel.View.DamageSimulationsLimit);
					}
				}, simulation, this.TacLevel.View.ProjectileSimulationsPerFrame, this.TacLevel.View.MillisecondsForSimulationsPerFrame, simulations);
				this.Cache[key] = result;
			}
			return result;
		}

		/// <summary>
		/// When an ability is given, the key and predictor use it, and the weapon and spread
		/// multiplier are left out of the key.
		/// </summary>
		public DamagePrediction GetPredictionForTargetActor(Weapon weapon, float projectilesSpreadMultiplier, Vector3 shooterPosition, TacticalAbilityTarget target, bool simulation, int simulations = -1, TacticalAbility ability = null)
		{
			bool hasAbility = ability != null;
			PredictionCacheKey key;
			if (ability != null)
			{
				key = new PredictionCacheKey
				{
					Ability = ability,
					ShooterPos = shooterPosition,
					Target = target,
					SimulationMode = simulation
				};
			}
			else
			{
				key = new PredictionCacheKey
				{
					Weapon = weapon,
					ShooterPos = shooterPosition,
					Target = target,
					SimulationMode = simulation,
					ProjectilesSpreadMultiplier = projectilesSpreadMultiplier
				};
			}
			DamagePrediction result = null;
			object cached;
			DamagePredictor damagePredictor = hasAbility ? new DamagePredictor(ability, shooterPosition, target) : new DamagePredictor(weapon, projectilesSpreadMultiplier, shooterPosition, target, false);
			// Falls back to ShootTargetActor when the target has no direct actor.
			TacticalActorBase targetActor = target.Actor != null ? target.Actor : target.ShootTargetActor;
			if (!this.Cache.TryGetValue(key, out cached))
			{
				// On a miss, only TacticalActor or StructuralTarget targets are simulated. For any
				// other target, null is returned and nothing is cached.
				if (targetActor is TacticalActor || targetActor is StructuralTarget)
				{
					result = damagePredictor.Simulate(targetActor, new DamagePrediction(), simulation, this.TacLevel.View.DamageSimulationsLimit, this.TacLevel.View.ProjectileSimulationsPerFrame, this.TacLevel.View.MillisecondsForSimulationsPerFrame, simulations);
					this.Cache.Add(key, result);
				}
			}
			else
			{
				DamagePrediction cachedPrediction = (DamagePrediction)cached;
				result = damagePredictor.Simulate(targetActor, cachedPrediction, simulation, this.TacLevel.View.DamageSimulationsLimit, this.TacLevel.View.ProjectileSimulationsPerFrame, this.TacLevel.View.MillisecondsForSimulationsPerFrame, simulations);
				this.Cache[key] = result;
			}
			return result;
		}

		public void GetPredictionForAffectedActors(out List<DamagePrediction> actorPredictions, Weapon weapon, float projectilesSpreadMultiplier, Vector3 shooterPosition, TacticalAbilityTarget target, bool simulation, int simulations = -1)
		{
			Vector3 workingPosition = target.GetWorkingPosition();
			// Cone weapons are simulated from the unsnapped working position on every call and
			// never use the cache.
			if (weapon.GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Cone)
			{
				DamagePredictor damagePredictor = new DamagePredictor(weapon, projectilesSpreadMultiplier, shooterPosition, new TacticalAbilityTarget(workingPosition), true);
				actorPredictions = new List<DamagePrediction>();
				damagePredictor.Simulate(actorPredictions, new List<DamagePrediction>(), simulation, this.TacLevel.View.DamageSimulationsLimit, this.TacLevel.View.ProjectileSimulationsPerFrame, this.TacLevel.View.MillisecondsForSimulationsPerFrame, -1);
				return;
			}
			// Snaps the aim point to a floor grid so that nearby aim points share a cache entry.
			// The key leaves SimulationMode at false whatever is passed.
			TacticalAbilityTarget snappedTarget = new TacticalAbilityTarget(this.TacLevel.Map.SnapXYZGranular(workingPosition, UnityLayers.FloorAllMask, this.TacLevel.View.TileDivisionFactorForSimulation, 0.5f));
			PredictionCacheKey key = new PredictionCacheKey
			{
				Weapon = weapon,
				ShooterPos = shooterPosition,
				Target = snappedTarget,
				ProjectilesSpreadMultiplier = projectilesSpreadMultiplier
			};
			object cached;
			if (!this.Cache.TryGetValue(key, out cached))
			{
				DamagePredictor newPredictor = new DamagePredictor(weapon, projectilesSpreadMultiplier, shooterPosition, snappedTarget, true);
				actorPredictions = new List<DamagePrediction>();
				newPredictor.Simulate(actorPredictions, new List<DamagePrediction>(), simulation, this.TacLevel.View.DamageSimulationsLimit, this.TacLevel.View.ProjectileSimulationsPerFrame, this.TacLevel.View.MillisecondsForSimulationsPerFrame, simulations);
				this.Cache.Add(key, actorPredictions);
				return;
			}
			// When simulations is 1, the cached list is returned as is, without rerunning.
			if (simulations == 1)
			{
				actorPredictions = (cached as List<DamagePrediction>);
				return;
			}
			// Reruns with the cached list as prior results. This passes -1 rather than the
			// caller's simulations count, then stores the new list.
			DamagePredictor rerunPredictor = new DamagePredictor(weapon, projectilesSpreadMultiplier, shooterPosition, snappedTarget, true);
			actorPredictions = new List<DamagePrediction>();
			rerunPredictor.Simulate(actorPredictions, (List<DamagePrediction>)cached, simulation, this.TacLevel.View.DamageSimulationsLimit, this.TacLevel.View.ProjectileSimulationsPerFrame, this.TacLevel.View.MillisecondsForSimulationsPerFrame, -1);
			this.Cache[key] = actorPredictions;
		}
	}
}
