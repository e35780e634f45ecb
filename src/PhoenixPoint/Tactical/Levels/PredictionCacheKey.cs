/*
 * Identifies one damage prediction so that TacSituationCache can reuse it. Its callers fill either
 * Weapon or Ability, so the unused one stays null. Equality compares the spread multiplier with a
 * tolerance, but every other field is compared exactly.
 */
using System;
using System.Collections.Generic;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	public struct PredictionCacheKey
	{
		public Weapon Weapon;

		public TacticalAbility Ability;

		public Vector3 ShooterPos;

		public TacticalAbilityTarget Target;

		public bool SimulationMode;

		public float ProjectilesSpreadMultiplier;

		/// <summary>
		/// Two keys match only if all six fields match. For example, spread multipliers of 1.0 and
		/// 1.000005 count as equal because they differ by less than 1E-05.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is PredictionCacheKey))
			{
				return false;
			}
			PredictionCacheKey predictionCacheKey = (PredictionCacheKey)obj;
			return EqualityComparer<Weapon>.Default.Equals(this.Weapon, predictionCacheKey.Weapon) && EqualityComparer<TacticalAbility>.Default.Equals(this.Ability, predictionCacheKey.Ability) && EqualityComparer<Vector3>.Default.Equals(this.ShooterPos, predictionCacheKey.ShooterPos) && EqualityComparer<TacticalAbilityTarget>.Default.Equals(this.Target, predictionCacheKey.Target) && this.SimulationMode == predictionCacheKey.SimulationMode && Utl.Equals(this.ProjectilesSpreadMultiplier, predictionCacheKey.ProjectilesSpreadMultiplier, 1E-05f);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Each field's hash is folded in by multiplying the running value and adding to
				// it. The unchecked block lets overflow wrap around instead of throwing.
				int hashCode = -1797941576 * -1521134295 + base.GetHashCode();
				hashCode = hashCode * -1521134295 + EqualityComparer<Weapon>.Default.GetHashCode(this.Weapon);
				hashCode = hashCode * -1521134295 + EqualityComparer<TacticalAbility>.Default.GetHashCode(this.Ability);
				hashCode = hashCode * -1521134295 + EqualityComparer<Vector3>.Default.GetHashCode(this.ShooterPos);
				hashCode = hashCode * -1521134295 + EqualityComparer<TacticalAbilityTarget>.Default.GetHashCode(this.Target);
				hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.SimulationMode);
				return hashCode * -1521134295 + EqualityComparer<float>.Default.GetHashCode(this.ProjectilesSpreadMultiplier);
			}
		}
	}
}
