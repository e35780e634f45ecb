/*
 * Tunes MindControlAbility: the status it applies, an event raised after control, whether the
 * caster attaches through EnterVehicleAbility, and will point upkeep, comparison and failure
 * penalty.
 */
using System;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.View.ViewModules;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "MindControlAbilityDef", menuName = "Defs/Abilities/Tactical/MindControlAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class MindControlAbilityDef : TacticalAbilityDef
    {
        [Header("Mind Control Ability")]
        public MindControlStatusDef MindControlStatusDef;
        public TacticalEventDef EndEffect;
        public bool AttachToTarget;
        [Tooltip("If enabled the status will cost will points each turn until they reach 0")]
        public bool HasWillPointsUpkeep;
        /// <summary>
        /// When set, targets with more will points than the caster are filtered out.
        /// </summary>
        public bool CheckAgainstTargetWillPoints;
        [Tooltip("Penalty is the target actor's will points with the multiplier applied")]
        [Range(0f, 1f)]
        public float FailureToControlPenalty = 0.25f;
    }
}
