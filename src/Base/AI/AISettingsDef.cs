/*
 * Asset of AI tuning values. The faction reads the selection switch, the considered-action count
 * and the score ratio; the other fields configure alerting, damage falloff curves and enemy
 * weights.
 */
using System;
using Base.Core;
using Base.Defs;
using Base.Utils.PropertyAttributes;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace Base.AI
{
    [CreateAssetMenu(fileName = "AISettingsDef", menuName = "Defs/AI/AISettingsDef")]
    public class AISettingsDef : BaseDef
    {
        
        [HeaderAttribute("AI Alerted Settings:")]
        [EnumMask] public ActorType NonAlertingEnemiesMask;
        public TacStatusDef AlertedStatusDef;
        public AiBlackboardTagDef ExcludeFromBlackboardTagDef;
        [Header("Shooting")]
        public AnimationCurve DamageFalloffByWeaponSpread;
        [Header("Overwatch")]
        public AnimationCurve OverwatchDamageFalloffByWeaponSpread;
        public bool UseNewSelectionAlgorithm = true;
        /// <summary>
        /// Serves as the top-target count for early exit and as the per-action cap in the new
        /// selection; in the old selection, zero or less means no cap.
        /// </summary>
        public int NumberOfActionsConsidered = 3;
        [Tooltip("If the ratio of Action.Score / BestActionScore is lower than this value it will be discarded from the weighted random")]
        [Range(0.0f, 1.0f)]
        public float MinConsideredActionScoreRatio = 0.25f;

        [Header("Enemy Weights")]
        public float CivilianWeight = 0.75f;
        public float CombatantWeight = 1f;
        public float ResourceCrateWeight = 0.5f;
        public float KeyStructureWeight = 1f;
        public float HighPriorityTargetWeight = 2f;
    }
}
