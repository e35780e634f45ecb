/*
 * Data asset configuring ApplyDamageEffectAbility: the damage payload it delivers, where the
 * damage originates relative to the actor, whether the action animation plays first, and an
 * optional effect applied on the actor afterwards.
 */
using Base;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View.ViewControllers;
using Base.Serialization.General;
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "ApplyDamageEffectAbilityDef", menuName = "Defs/Abilities/Tactical/ApplyDamageEffectAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class ApplyDamageEffectAbilityDef : TacticalAbilityDef
    {
        [Header("Apply Damage Effect Ability")]
        public bool MultipleTargetSimulation = false;

        public DamagePayload DamagePayload;

        [Tooltip("The effect target position offset from the Tactical actor position")]
        public Vector3 EffectPositionOffset;

        public bool ShouldPlayAnimation = false;

        /// <summary>
        /// When this is null, no extra effect is applied; it is also skipped during prediction.
        /// </summary>
        public EffectDef EffectToApplyOnActor;
    }
}
