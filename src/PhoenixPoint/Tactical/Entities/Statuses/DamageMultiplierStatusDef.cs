/*
 * Configures DamageMultiplierStatus: the affected damage types, the factor, an optional range and
 * the direction.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "DamageMultiplierStatusDef", menuName = "Defs/Statuses/DamageMultiplierStatus")]
	[DontCreateDefaultDefInstance]
	public class DamageMultiplierStatusDef : TacStatusDef
	{
		[Header("Damage Multiplier Status")]
		[Tooltip("If empty it will count for all damage")]
		public DamageTypeBaseEffectDef[] DamageTypeDefs;

		/// <summary>
		/// The default of 0.5 halves matched damage. Values can't go below 0.
		/// </summary>
		[Min(0f)]
		public float Multiplier = 0.5f;

		[Tooltip("<0 for infinite range")]
		public float Range = -1f;

		/// <summary>
		/// Read as flags, so one value can select both directions.
		/// </summary>
		public DamageMultiplierType MultiplierType = DamageMultiplierType.Incoming;

		/// <summary>
		/// Used only when checking outgoing damage.
		/// </summary>
		public GameTagDef[] OutgoingDamageTargetTags;
	}
}
