/*
 * Standard damage type settings: armour pierce and shred flags, an optional extra effect, and
 * whether the extra or custom effect starts from the pre-formula damage amount.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "StandardDamageTypeEffectDef", menuName = "Defs/DamageTypes/StandardDamageTypeEffect")]
    public class StandardDamageTypeEffectDef : DamageTypeBaseEffectDef
    {
        [Header("StandardDamageTypeEffectDef")]
        public bool HasArmourPierce;
        public bool HasArmourShred;
        public EffectDef AdditionalEffect;
        public bool ResetDamageAmountForAdditionalEffect;
        public bool ResetDamageAmountForCustomEffect;
    }
}
