/*
 * Asset definition holding the damage type, factor and multiplier type that
 * DamageMultiplierAbility reads.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;


namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "DamageMultiplierAbilityDef", menuName = "Defs/Abilities/Tactical/Resistance/DamageMultiplierAbilityDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class DamageMultiplierAbilityDef : TacticalAbilityDef
	{
		[Header("Damage Multiplier Ability")]
		public DamageTypeBaseEffectDef DamageTypeDef;

		/// <summary>
		/// The default of 0.5 halves matching damage. A value of 1 leaves damage unchanged, and 1.5
		/// raises it by half, which turns the resistance into a vulnerability. The editor keeps the
		/// value at or above zero.
		/// </summary>
		[Min(0f)]
		[Tooltip("If it is > 1 the resistance becomes a vulnerability")]
		public float Multiplier = 0.5f;
		public DamageMultiplierType MultiplierType = DamageMultiplierType.Incoming;
	}
}
