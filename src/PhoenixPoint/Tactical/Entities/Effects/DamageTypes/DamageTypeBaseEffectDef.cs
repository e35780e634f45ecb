/*
 * Base settings shared by damage type effects: the formula effect they delegate to, a layer mask
 * for area casts, UI visuals, and camera shake.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.DamageTypes
{
    [SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    public class DamageTypeBaseEffectDef : EffectDef
    {
        [Header("Damage Application Formula")]
        public EffectDef FormulaEffect;

        [Tooltip("Required for area of effect casts")]
        public LayerMask LayerMask;

        [Header("UI")]
        public ViewElementDef Visuals;

        [Header("Visual Effects")]
        public bool HasCameraShake;

        /// <summary>
        /// Validation logs an error when the formula is missing, or when it is this def itself,
        /// since applying the formula would then apply the same def again.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            if (FormulaEffect == null)
            {
                Debug.LogError(name + " requires a formula effect!", this);
            } 
            if (FormulaEffect == this)
            {
                Debug.LogError(name + " is linked to itself!", this);
            }
        }
    }
}
