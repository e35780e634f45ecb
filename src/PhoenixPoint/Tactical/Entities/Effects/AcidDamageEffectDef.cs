/*
 * Asset definition for the acid damage effect; it adds no fields to the damage effect definition
 * it extends.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Effects;

[SerializeType(InheritCustomCreateFrom = typeof(Base.Entities.Effects.EffectDef))]
[UnityEngine.CreateAssetMenu(fileName = "AcidDamageEffectDef", menuName = "Defs/Effects/AcidDamageEffect")]
public class AcidDamageEffectDef : DamageEffectDef
{
}
