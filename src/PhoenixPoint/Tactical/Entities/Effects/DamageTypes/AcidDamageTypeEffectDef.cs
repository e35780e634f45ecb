/*
 * Asset definition for acid damage over time; it adds no settings beyond those of
 * DamageOverTimeDamageTypeEffectDef.
 */
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "AcidDamageTypeEffectDef", menuName = "Defs/DamageTypes/AcidDamageTypeEffectDef")]
    public class AcidDamageTypeEffectDef : DamageOverTimeDamageTypeEffectDef
    {
    }
}
