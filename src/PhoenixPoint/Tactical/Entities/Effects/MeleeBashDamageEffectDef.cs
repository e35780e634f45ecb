/*
 * Tuning for the bash: the tag that selects which item modifications count, the fraction of the
 * initial damage dealt to the selected equipment (default 1), and a coefficient (default 0.25)
 * passed to the damage calculation.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
	[CreateAssetMenu(fileName = "MeleeBashDamageEffectDef", menuName = "Defs/Effects/MeleeBashDamageEffect")]
	public class MeleeBashDamageEffectDef : DamageEffectDef
	{
		public GameTagDef MeleeWeaponTagDef;
		public float DamageAmountForTheEquipment = 1f;
		public float EnduranceToDamageCoefficient = 0.25f;
	}
}
