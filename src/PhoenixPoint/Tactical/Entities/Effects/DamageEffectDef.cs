/*
 * Holds the damage range, per-target-kind multipliers, damage type and armour values a damage
 * effect reads, and rolls random damage and armour-shred amounts.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Base.Defs;
using Base.Serialization;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
	[CreateAssetMenu(fileName = "DamageEffectDef", menuName = "Defs/Effects/DamageEffect")]
	public class DamageEffectDef : EffectDef
	{
		public float MinimumDamage;

		public float MaximumDamage;

		public float ActorMultiplier = 1f;

		public float BodyPartMultiplier = 1f;

		/// <summary>
		/// ObjectMultiplier has no initializer, so it defaults to 0 while the other two multipliers
		/// default to 1; the attribute keeps values saved under the former field name.
		/// </summary>
		[FormerlySerializedAs("ObjectDamageMultiplier")]
		public float ObjectMultiplier;

		public DamageTypeBaseEffectDef DamageTypeDef;
		public float ArmourPiercing;
		public float ArmourShred;
		[Range(0, 100)]
		public int ArmourShredProbabilityPerc;

		/// <summary>
		/// Application types other than the three handled keep a multiplier of 1.
		/// </summary>
		public float GetDamageMultiplier(DamageApplicationType applicationType)
		{
			float result = 1f;
			switch (applicationType)
			{
				case DamageApplicationType.Actor:
					result = this.ActorMultiplier;
					break;
				case DamageApplicationType.BodyPart:
					result = this.BodyPartMultiplier;
					break;
				case DamageApplicationType.Object:
					result = this.ObjectMultiplier;
					break;
			}
			return result;
		}

		public float GenerateDamageAmount()
		{
			return UnityEngine.Random.Range(MinimumDamage, MaximumDamage);
		}

		/// <summary>
		/// The integer Random.Range excludes 100, so the roll is 0 to 99. With a probability of 30,
		/// rolls 0 to 29 shred, which is 30 percent. A probability of 0 never shreds and 100 always
		/// does.
		/// </summary>
		public float GenerateArmorShredAmount()
		{
			int result = UnityEngine.Random.Range(0, 100);
			bool shouldShred = result < ArmourShredProbabilityPerc;

			if (shouldShred)
				return ArmourShred;
			return 0f;
		}
	}
}
