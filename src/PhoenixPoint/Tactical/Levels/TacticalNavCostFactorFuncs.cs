/*
 * Supplies per-actor path cost factors. Stepping into a fire voxel costs the fire's current damage
 * times the actor's fire damage multiplier, clamped between 1 and the fire effect's maximum
 * damage; every other step costs 1. Frenzy and the multiplier are captured at construction, so an
 * instance reflects the actor's state at that moment. Two instances are equal only for the same
 * actor object with the same captured values.
 */
using System;
using System.Runtime.CompilerServices;
using Base.Levels.Nav;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	public class TacticalNavCostFactorFuncs : INavCostFactorFuncs
	{
		public TacticalNavCostFactorFuncs(TacticalActor actor)
		{
			this._actor = actor;
			this._isFrenzied = (this._actor.Status.GetStatus<FrenzyStatus>() != null);
			this._fireDamageMultiplier = this._actor.GetDamageMultiplierFor(this._actor.TacticalLevel.VoxelMatrix.VoxelMatrixData.FireDamageTypeDef, null);
			// The hash is precomputed from the readonly fields with a multiply-by-397 and xor
			// combine.
			this._hashCode = ((this._actor != null) ? RuntimeHelpers.GetHashCode(this._actor) : 0);
			this._hashCode = this._hashCode * 397 ^ this._isFrenzied.GetHashCode();
			this._hashCode = this._hashCode * 397 ^ this._fireDamageMultiplier.GetHashCode();
		}

		public float CostFactorFunc(Vector3 srcPos, Vector3 dstPos, NavAreas areas)
		{
			// Frenzied actors ignore fire entirely.
			if (this._isFrenzied)
			{
				return 1f;
			}
			TacticalVoxel voxel = this._actor.TacticalLevel.VoxelMatrix.GetVoxel(dstPos);
			if (voxel?.GetVoxelType() == TacticalVoxelType.Fire)
			{
				float currentDamage = ((FireVoxelManager)voxel.VoxelManager).CurrentDamage;
				float cost = currentDamage * this._fireDamageMultiplier;
				// A negative, NaN or infinite product is logged and replaced by the raw fire
				// damage.
				if (cost < 0f || float.IsNaN(cost) || float.IsInfinity(cost))
				{
					Debug.LogError(string.Format("The cost between nodes {0} and {1} is illegal: {2}.\n", srcPos, dstPos, cost) + string.Format("FireVoxelDamage: {0} | FireDamageMultiplier: {1}", currentDamage, this._fireDamageMultiplier));
					cost = currentDamage;
				}
				float maximumDamage = this._actor.TacticalLevel.VoxelMatrix.VoxelMatrixData.FireDamageEffectDef.MaximumDamage;
				// Damage 10 with multiplier 0.5 gives 5. A multiplier of 0 gives 0, which the
				// floor raises to 1.
				return Mathf.Clamp(cost, 1f, maximumDamage);
			}
			return 1f;
		}

		public float MaxCostFactorFunc(NavAreas areas)
		{
			// Matches the ceiling used by the clamp in CostFactorFunc.
			return this._actor.TacticalLevel.VoxelMatrix.VoxelMatrixData.FireDamageEffectDef.MaximumDamage;
		}

		public bool CanStraightenPositionFunc(Vector3 pos, NavAreas areas)
		{
			if (this._isFrenzied)
			{
				return true;
			}
			TacticalVoxel voxel = this._actor.TacticalLevel.VoxelMatrix.GetVoxel(pos);
			// Straightening is refused on fire voxels unless the actor's multiplier is at most
			// 1e-5.
			return !(voxel?.GetVoxelType() == TacticalVoxelType.Fire) || this._fireDamageMultiplier <= 1E-05f;
		}

		public override bool Equals(object other)
		{
			TacticalNavCostFactorFuncs tacticalNavCostFactorFuncs = other as TacticalNavCostFactorFuncs;
			return tacticalNavCostFactorFuncs != null && this.Equals(tacticalNavCostFactorFuncs);
		}

		public bool Equals(TacticalNavCostFactorFuncs other)
		{
			// Compares the actor by reference and the multiplier by exact float equality.
			return ReferenceEquals(this._actor, other._actor) && (this._isFrenzied == other._isFrenzied && this._fireDamageMultiplier.Equals(other._fireDamageMultiplier));
		}

		public override int GetHashCode()
		{
			return this._hashCode;
		}

		private readonly TacticalActor _actor;

		private readonly bool _isFrenzied;

		private readonly float _fireDamageMultiplier;

		private readonly int _hashCode;
	}
}
