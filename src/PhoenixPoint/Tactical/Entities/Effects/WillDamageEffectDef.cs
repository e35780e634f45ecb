/*
 * Settings for WillDamageEffect on top of the normal damage def.
 */
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
	[CreateAssetMenu(fileName = "WillDamageEffectDef", menuName = "Defs/Effects/WillDamageEffect")]
	public class WillDamageEffectDef : DamageEffectDef
	{
		/// <summary>
		/// An optional status queued when the hit brings will points to zero; null disables it.
		/// </summary>
		[Header("WillDamageEffectDef")]
		public TacStatusDef StatusOnWillpointsReachingZero;
	}
}
