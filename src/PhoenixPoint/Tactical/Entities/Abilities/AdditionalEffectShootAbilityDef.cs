/*
 * Data asset configuring AdditionalEffectShootAbility. On top of the normal shoot settings, it
 * chooses which effect is added, who receives it, what counts as its source, and at which moment
 * of the shot it is applied. Validation reports a missing effect as an error.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "AdditionalEffectShootAbilityDef", menuName = "Defs/Abilities/Tactical/Shoot/AdditionalEffectShoot")]
    [DefTarget(typeof(AdditionalEffectShootAbility))]
    [SerializeType(InheritCustomCreateFrom = typeof(ShootAbilityDef))]
    public class AdditionalEffectShootAbilityDef : ShootAbilityDef
    {
        [Tooltip("What is considered the source of the additional Effect when it is being applied")]
        public AdditionalEffectSource EffectSource;

        [Header("Additional Effect Settings")]
        public AdditionalEffectTarget EffectTarget = AdditionalEffectTarget.ShootTarget;

        public AdditionalEffectApplicationMoment EffectApplicationMoment;

        /// <summary>
        /// Applied once per shot, or twice when the moment is BeforeAndAfterShot.
        /// </summary>
        [Tooltip("Effect to be applied on the effect target before or after the shooting is executed")]
        public EffectDef AdditionalEffectDef;

        public override void ValidateObject()
        {
            base.ValidateObject();
            // This check only logs the problem; validation does not stop the asset from being
            // used.
            if (AdditionalEffectDef == null)
            {
                Debug.LogError("AdditionalEffectShootAbility requires an AdditionalEffect!", this);
            }
        }
    }
}
