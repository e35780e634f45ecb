/*
 * Data asset configuring ApplyEffectAbility: which effect it applies, plus flags selecting its
 * triggers, its target set, condition filtering and damage simulation.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "ApplyEffectAbilityDef", menuName = "Defs/Abilities/Tactical/ApplyEffectAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class ApplyEffectAbilityDef : TacticalAbilityDef
    {
        [Header("Apply Effect Ability")]
        public EffectDef EffectDef;
        /// <summary>
        /// When false, only one target receives the effect.
        /// </summary>
        public bool ApplyToAllTargets = true;
        public bool ApplyOnStartTurn = false;
        /// <summary>
        /// Takes effect only when the ability is not Active.
        /// </summary>
        public bool ApplyOnMove = false;
        public bool CheckApplicationConditions = false;//toggle for custom application condition check
        public bool SimulatesDamage = false;
        public bool MultipleTargetSimulation = false;
    }
}
