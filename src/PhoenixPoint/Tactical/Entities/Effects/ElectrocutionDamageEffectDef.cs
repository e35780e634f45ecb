/*
 * Adds no fields to DamageEffectDef; it is a separate asset type for electrocution damage and
 * reuses the base def's serialization creation.
 */
using Base.Serialization;
using UnityEngine;
using Base.Serialization.General;
using Base.Entities.Effects;
namespace PhoenixPoint.Tactical.Entities.Effects
{
	[SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
	[CreateAssetMenu(fileName = "ElectrocutionDamageEffectDef", menuName = "Defs/Effects/ElectrocutionDamageEffect")]
	public class ElectrocutionDamageEffectDef : DamageEffectDef
	{

	}
}
