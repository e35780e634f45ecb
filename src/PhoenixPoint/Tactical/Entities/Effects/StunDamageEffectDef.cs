/*
 * Settings for StunDamageEffect on top of the normal damage def.
 */
using Base.Entities.Effects;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{

    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "StunDamageEffectDef", menuName = "Defs/Effects/StunDamageEffect")]
	public class StunDamageEffectDef : DamageEffectDef
	{
		/// <summary>
		/// When set, the stun amount compared against the threshold is the amount left after
		/// armour, not the raw amount.
		/// </summary>
		[Header("StunDamageEffectDef")]
		public bool LoweredByArmour;

		[Tooltip("Enabled - the status application check will be done against actor's Endurance (or max HP when no toughness) taking into account PercentageOfEndurance\nDisabled - application check will be against current health points")]
		public bool CheckAgainstEndurance;

		[Tooltip("Only in effect when CheckAgainstEndurance is active")]
		public float PercentageOfEndurance = 0.2f;

		/// <summary>
		/// The status queued on a successful stun; it is not used when the payload sets
		/// KeywordFlow.
		/// </summary>
		public PhoenixPoint.Tactical.Entities.Statuses.StunStatusDef StunStatusDef;
	}
}
