/*
 * Gates an AI decision on the acting actor's stats. The def holds a list of conditions. Each one
 * compares action points, will points or health against a fraction of that stat's maximum. The
 * consideration checks them in order and returns 0 at the first one that fails. Otherwise it
 * returns 1, so an empty list always passes. For example, Health with Less and Quantity 0.5 on an
 * actor with 100 maximum health passes only below 50.
 */
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    [DefTarget(typeof(AIActorStatsConditionsConsideration))]
    [CreateAssetMenu(fileName = "ActorStatsConditions_AIConsiderationDef", menuName = "Defs/AI/Considerations/ActorStatsConditions_AIConsiderationDef")]
    [DontCreateDefaultDefInstance]
    public class AIActorStatsConditionsConsiderationDef : AIConsiderationDef
    {
        /// <summary>
        /// All conditions must hold, which makes the list an AND.
        /// </summary>
        public Condition[] Conditions;
        [Serializable]
        public class Condition
        {
            public StatType Stat;
            public ConditionType ConditionType;
            /// <summary>
            /// Fraction of the stat's maximum, limited to 0..1 in the inspector. The threshold is
            /// Quantity times Max.
            /// </summary>
            [Range(0, 1)]
            public float Quantity = 1;
        }

        /// <summary>
        /// The operator that compares the current stat value with Quantity * Max.
        /// </summary>
        public enum ConditionType
        {
            Equals,
            Less,
            Greater,
            LessOrEqual,
            GreaterOrEqual
        }

        /// <summary>
        /// Each value maps to a status stat looked up by name in Evaluate.
        /// </summary>
        public enum StatType
        {
            ActionPoints,
            WillPoints,
            Health
        }
    }

    public class AIActorStatsConditionsConsideration : AIConsideration
    {
        private AIActorStatsConditionsConsiderationDef StatsConditionsDef => BaseDef as AIActorStatsConditionsConsiderationDef;

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            TacticalActorBase tacticalActorBase = actor as TacticalActorBase;

            foreach (var condition in StatsConditionsDef.Conditions)
            {
                StatusStat stat = null;
                // The stat is looked up by its string name on the actor's status.
                switch (condition.Stat)
                {
                    case AIActorStatsConditionsConsiderationDef.StatType.ActionPoints:
                        stat = (StatusStat)tacticalActorBase.Status.GetStat("ActionPoints");
                        break;
                    case AIActorStatsConditionsConsiderationDef.StatType.WillPoints:
                        stat = (StatusStat)tacticalActorBase.Status.GetStat("WillPoints");
                        break;
                    case AIActorStatsConditionsConsiderationDef.StatType.Health:
                        stat = (StatusStat)tacticalActorBase.Status.GetStat("Health");
                        break;
                }

                // Starting from true means a comparison type not listed below counts as passing.
                bool success = true;
                switch (condition.ConditionType)
                {
                    case AIActorStatsConditionsConsiderationDef.ConditionType.Equals:
                        // This is an exact float comparison. With Quantity 1 it checks that the
                        // stat is at its maximum.
                        success = stat == (condition.Quantity * stat.Max);
                        break;
                    case AIActorStatsConditionsConsiderationDef.ConditionType.Less:
                        success = stat < (condition.Quantity * stat.Max);
                        break;
                    case AIActorStatsConditionsConsiderationDef.ConditionType.LessOrEqual:
                        success = stat <= (condition.Quantity * stat.Max);
                        break;
                    case AIActorStatsConditionsConsiderationDef.ConditionType.Greater:
                        success = stat > (condition.Quantity * stat.Max);
                        break;
                    case AIActorStatsConditionsConsiderationDef.ConditionType.GreaterOrEqual:
                        success = stat >= (condition.Quantity * stat.Max);
                        break;
                }

                // Any failed condition rejects the whole consideration, and later conditions are
                // not read.
                if(!success)
                    return 0f;
            }

            return 1f;
        }
    }
}
