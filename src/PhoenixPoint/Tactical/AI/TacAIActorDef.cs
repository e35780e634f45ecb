/*
 * Designer-set configuration read by TacAIActor. It holds the default alert data used when none
 * was set, the deaths that trigger an alert, whether alert behavior exists at all and how fast the
 * alert radius grows, alongside action templates keyed by class or status.
 */
using System;
using Base.AI.Defs;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
namespace PhoenixPoint.Tactical.AI
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [DefTarget(typeof(TacAIActor))]
    [CreateAssetMenu(fileName = "TacAIActorDef", menuName = "Defs/AI/TacAIActorDef")]
    public class TacAIActorDef : ObjectDef
    {

        public AIActorData AIActorData;

        public AIActionsTemplateDef AIActionsTemplateDef;

        public TacAIActorDef.ClassDependentTemplate[] ClassDependentTemplates;

        public TacAIActorDef.StatusDependentTemplate[] StatusDependentTemplates;

        public int TurnOrderPriority;

        [Header("Activate On Actor Death")]
        public TacticalActorDef[] ObservedActorDeaths;

        /// <summary>
        /// When this is false, SetAlerted does nothing and GetEnemyMask returns its mask unchanged.
        /// </summary>
        [Header("Alert Behavior")]
        public bool HasAlertBehavior = true;

        /// <summary>
        /// Added to AlertRadiusBonus at each StartTurn where the actor is still unalerted and finds
        /// no alerted ally.
        /// </summary>
        public float AlertRadiusBonusPerTurn = 2f;

        [Serializable]
        public class StatusDependentTemplate
        {
            public StatusDef StatusDef;

            public AIActionsTemplateDef TemplateDef;
        }

        [Serializable]
        public class ClassDependentTemplate
        {
            public ClassTagDef ClassTagDef;

            public AIActionsTemplateDef TemplateDef;
        }
    }
}
