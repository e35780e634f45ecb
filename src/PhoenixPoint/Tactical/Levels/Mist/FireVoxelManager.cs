/*
 * Tracks how strongly one fire voxel burns and what that fire damages. On the first faction's turn
 * start, the manager first damages destructibles in three boxes around the voxel. It then empties
 * the voxel if a downward cast finds no floor, and otherwise lowers its damage by a fixed
 * decrement until the fire goes out. Each damage change is sent to the voxel's sound and blob as a
 * fraction of the maximum. Static helpers average the damage of the fire voxels an actor touches
 * and apply it to each of the actor's health slots, optionally through a damage predictor.
 */
using System;
using System.Collections.Generic;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using UnityEngine;
using Nav = Base.Levels.Nav;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels.Destruction;

namespace PhoenixPoint.Tactical.Levels.Mist
{
	[SerializeType]
	public class FireVoxelManager : ITacticalVoxelManager, ITurnBased
	{
		public Base.Defs.DefRepository Repo
		{
			get { return _voxel.Matrix.TacticalLevel.Repo; }
		}

		[SerializeMember]
		private TacticalVoxel _voxel;
		[SerializeMember]
		private float _currentDamage;

		public float CurrentDamage
		{
			get { return _currentDamage; }
			set { SetCurrentDamage(value); }
		}
		public float MaxDamage { get; private set; }
		public float MinDamage { get; private set; }

		public int TurnNumber
		{
			get { return _voxel.Matrix.TacticalLevel.FirstFaction.TurnNumber; }
		}

		public FireVoxelManager()
		{
		}

		public FireVoxelManager(TacticalVoxel voxel, float currentDamage = 0)
		{
			_voxel = voxel;

			// MinDamage is the smallest positive value reached by repeatedly subtracting the
			// decrement from the maximum: a maximum of 10 with a decrement of 3 steps 10, 7, 4, 1
			// and stops at 1.
			MaxDamage = _voxel.Matrix.VoxelMatrixData.FireDamageEffectDef.MaximumDamage;
			MinDamage = MaxDamage;
			while (MinDamage - _voxel.Matrix.VoxelMatrixData.FireDamageDecrement > 0)
			{
				MinDamage -= _voxel.Matrix.VoxelMatrixData.FireDamageDecrement;
			}

			// A currentDamage of zero means the fire starts at full maximum damage.
			CurrentDamage = !Utl.IsZero(currentDamage) ? currentDamage : _voxel.Matrix.VoxelMatrixData.FireDamageEffectDef.MaximumDamage;
		}

		public void OnSpawn()
		{
		}

		public void OnDespawn()
		{
		}

		public void OnStack()
		{
			CurrentDamage = _voxel.Matrix.VoxelMatrixData.FireDamageEffectDef.MaximumDamage;
		}

		public void StartTurn()
		{
			// Checking for the first faction makes the fire burn once per round, not once per
			// faction turn.
			if (_voxel.Matrix.TacticalLevel.CurrentFaction == _voxel.Matrix.TacticalLevel.FirstFaction)
			{
				ApplyFireDamage();
			}
		}

		public void EndTurn()
		{
		}

		private void SetCurrentDamage(float damage)
		{
			_currentDamage = damage;
			// Intensity is the fraction of the maximum: 4 of 10 gives 0.4.
			float intensity = _currentDamage / _voxel.Matrix.VoxelMatrixData.FireDamageEffectDef.MaximumDamage;
			_voxel.GetSound().SetParam(_voxel.GameObject, intensity);
			_voxel.BlobComponent.SetIntensity(intensity);
		}

		private void ApplyFireDamage()
		{
			ApplyFireDamageToEnvironment(CurrentDamage);

			// The floor check in the environment pass may already have emptied the voxel, and then
			// no decrement is applied.
			if (_voxel.IsEmpty())
			{
				return;
			}

			// With a maximum of 10 and a decrement of 3, the fire deals 10, 7, 4 and 1 on
			// successive rounds. After the fourth round the damage is -2, below the 0.01 cutoff,
			// so the voxel is emptied.
			CurrentDamage -= _voxel.Matrix.VoxelMatrixData.FireDamageDecrement;
			if (CurrentDamage < 0.01f)
			{
				_voxel.SetVoxelType(TacticalVoxelType.Empty);
			}
		}

		public bool ApplyFireDamageToActor(TacticalActorBase actor)
		{
			// _touchedVoxels is static and shared by all managers, so it is cleared before the
			// perception query refills it.
			_touchedVoxels.Clear();
			if (actor.TacticalPerceptionBase != null)
			{
				if (actor.TacticalPerceptionBase.IsTouchingVoxel(TacticalVoxelType.Fire, null, _touchedVoxels))
				{
					// Starting from 0 lets the static overload compute a plain average of the
					// touched voxels.
					return ApplyFireDamageToActor(actor, _touchedVoxels, _voxel, 0f);
				}
			}

			return false;
		}

		public static bool ApplyFireDamageToActor(TacticalActorBase actor, IEnumerable<TacticalVoxel> fireVoxels, object source, float fireDamage, DamagePredictor damagePredictor = null)
		{
			// Without a predictor, the damage is the incoming value plus each voxel's
			// CurrentDamage, divided by the voxel count: voxels at 10 and 4 with a start of 0 give
			// 7. With a predictor, fireDamage is used as given. Every voxel passed here must hold
			// a FireVoxelManager because of the cast.
			if (damagePredictor == null)
			{
				int i = 0;
				foreach (TacticalVoxel voxel in fireVoxels)
				{
					FireVoxelManager manager = (FireVoxelManager)voxel.VoxelManager;
					fireDamage += manager.CurrentDamage;
					i++;
				}

				fireDamage /= i;
			}

			return ApplyFireDamageToActor(actor, source, fireDamage, damagePredictor);
		}

		public static bool ApplyFireDamageToActor(TacticalActorBase actor, object source, float fireDamage, DamagePredictor damagePredictor = null)
		{
			// Returns true for any positive damage, even when the actor is not a TacticalActor and
			// nothing is applied.
			if (fireDamage > 0)
			{
				TacticalActor tacticalActor = actor as TacticalActor;
				if (tacticalActor != null)
				{
					DamageAccumulation damageAccumulation = GetFireDamageAccumulation(tacticalActor, source, fireDamage);

					foreach (ItemSlot itemSlot in tacticalActor.BodyState.GetHealthSlots())
					{
						// With a predictor, each slot is replaced by its predicting receiver, so
						// the damage can be simulated instead of dealt.
						damageAccumulation.AddTarget(damagePredictor == null ? itemSlot : damagePredictor.GetPredictingReceiver(itemSlot), Vector3.zero, Vector3.zero, CastHit.Empty, damagePredictor);
					}

					damageAccumulation.ApplyAddedDamage();
				}

				return true;
			}

			return false;
		}

		public static DamageAccumulation GetFireDamageAccumulation(TacticalActorBase actor, object source, float damageValue = -1)
		{
			// -1 marks the case with no explicit value, which selects the constructor that takes
			// only the fire damage def and the source.
			if (Utl.Equals(damageValue, -1))
			{
				return new DamageAccumulation(actor.TacticalLevel.VoxelMatrix.VoxelMatrixData.FireDamageEffectDef, source);
			}
			else
			{
				return new DamageAccumulation(actor.TacticalLevel.VoxelMatrix.VoxelMatrixData.FireDamageEffectDef, source, damageValue);
			}
		}

		private void ApplyFireDamageToEnvironment(float damage)
		{
			// Two thin slabs, 1.2 by 1 by 0.3 and rotated copies of each other, cross in a plus
			// shape centred 0.6 above the voxel position. This catches walls along either
			// horizontal axis.
			Bounds horBound = new Bounds(_voxel.Position + Vector3.up * 0.6f, new Vector3(1.2f, 1f, 0.3f));
			ApplyDamageToDestructibles(damage, horBound);

			horBound = new Bounds(_voxel.Position + Vector3.up * 0.6f, new Vector3(0.3f, 1f, 1.2f));
			ApplyDamageToDestructibles(damage, horBound);

			// The column is centred 1.2 up with a height of 2.6, so it spans from 0.1 below to 2.5
			// above the position. A destructible inside several boxes is damaged once per box.
			Bounds verBound = new Bounds(_voxel.Position + Vector3.up * 1.2f, new Vector3(0.3f, 2.6000001f, 0.3f));
			ApplyDamageToDestructibles(damage, verBound);

			//easier (faster) to use while casting down just to see if there was no floor
			_cast.Reset();
			_cast.LayerMask = (int)UnityLayers.BlockingAll;
			_cast.MaxDistance = 1.0f;
			_cast.SingleResult = true;
			// The ray starts 0.5 above the position and travels 1.0 down, so only blocking
			// geometry within 0.5 below counts as floor.
			_cast.Ray = new Ray(_voxel.Position + Vector3.up * 0.5f, Vector3.down);
			if (!_cast.Cast())
			{
				_voxel.SetVoxelType(TacticalVoxelType.Empty);
			}
		}

		private void ApplyDamageToDestructibles(float damage, Bounds bounds)
		{
			foreach (DestructableBase destructable in GetDestructiblesInBounds(bounds))
			{
				DamageResult damageResult = new DamageResult
				{
					HealthDamage = damage * destructable.GetFlammability(),
					ImpactForce = Vector3.up * 500,
					DamageOrigin = destructable.transform.position
				};

				foreach (IDamageReceiver damageReceiver in destructable.GetDamageReceiversInBounds(bounds))
				{
					// A receiver is damaged only when the flammability-scaled damage is at least
					// its current health.
					if (!(damageResult.HealthDamage < damageReceiver.GetHealth()))
					{
						damageReceiver.ApplyDamage(damageResult);
					}
				}
			}
		}

		private IEnumerable<DestructableBase> GetDestructiblesInBounds(Bounds bounds)
		{
			// _cast is static and also used by the floor check, so it is reset first. Because this
			// method is an iterator, the cast runs only when enumeration begins.
			_cast.Reset();
			_cast.LayerMask = (int)UnityLayers.BlockingAll;
			// A zero distance with a box shape turns the cast into an overlap query at the bounds'
			// centre, and SingleResult false returns every hit.
			_cast.MaxDistance = 0;
			_cast.SingleResult = false;
			_cast.Ray.origin = bounds.center;
			_cast.Box = new Base.Utils.Maths.Box(new AABB(-bounds.extents, bounds.extents), Quaternion.identity);
			_cast.Cast();
			foreach (CastResult result in _cast.Results)
			{
				DestructableBase destructable = result.Collider.GetComponentInChildren<DestructableBase>();
				if (destructable != null)
				{
					yield return destructable;
				}
			}
		}

		private static List<TacticalVoxel> _touchedVoxels = new List<TacticalVoxel>();
		private static PhysicsCast _cast = new PhysicsCast();
	}
}
