/*
 * Pairs a keyword def with its value and builds a damage accumulation from it. The dealer's attack
 * bonus is added only for keywords that apply standard damage.
 */
using System;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	[Serializable]
	[SerializeType]
	public class DamageKeywordPair
	{
		public DamageKeywordDef DamageKeywordDef;
		public float Value;

		public DamageAccumulation GenerateDamageAccumulation(DamagePayload payload, IDamageDealer damageDealer)
		{
			return new DamageAccumulation(payload, damageDealer, GenerateDamageValue(damageDealer.GetTacticalActor().CharacterStats.BonusAttackDamage), !DamageKeywordDef.SoloEffector);
		}

		public float GenerateDamageValue(Base.Entities.Statuses.BaseStat damageBonusStat = null)
		{
			// The bonus is computed from Value itself. Keywords without AppliesStandardDamage keep
			// the raw Value even when a bonus stat exists.
			if (damageBonusStat != null && DamageKeywordDef.AppliesStandardDamage)
			{
				return Value + damageBonusStat.CalcModValueBasedOn(Value);
			}
			return Value;
		}

		public override string ToString()
		{
			return $"{DamageKeywordDef.Visuals?.DisplayName1.Localize()} {Value}";
		}
	}
}
