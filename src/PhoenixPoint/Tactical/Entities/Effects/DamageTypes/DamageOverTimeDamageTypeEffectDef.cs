/*
 * Settings for DamageOverTimeDamageTypeEffect, whose formula effect must be a TacStatusEffectDef;
 * ValidateObject logs an error when it is missing or of another type.
 */
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "DamageOverTimeDamageTypeEffectDef", menuName = "Defs/DamageTypes/DamageOverTimeDamageTypeEffect")]
    public class DamageOverTimeDamageTypeEffectDef : DamageTypeBaseEffectDef
    {
        [Header("DamageOverTimeDamageTypeEffectDef")]
        public bool HasArmourPierce;

        public bool AffectsObjects;

        [Tooltip("If enabled each target can be hit only once by raycasts per application")]
        public bool AffectTargetOnlyOncePerApplication;

        public EffectDef EnemyReactionEffect;

        public TacStatusEffectDef GetStatusFormulaEffect()
        {
            // A formula effect of another type makes this cast throw; a null one returns null,
            // which the effect treats as nothing to apply.
            return (TacStatusEffectDef)FormulaEffect;
        }

        public override void ValidateObject()
        {
            base.ValidateObject();
            if (FormulaEffect == null || !(FormulaEffect is TacStatusEffectDef))
            {
                Debug.LogError($"{this} requires a {typeof(TacStatusEffectDef)} for formula effect!", this);
            }
        }
    }
}
