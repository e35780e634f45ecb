/*
 * Scores the target actor's share of a chosen stat among its living friendly actors, or one minus
 * that share when the def prefers the minimum. The def's enum picks the stat, and Evaluate turns
 * it into the stat name used for every lookup.
 */
using System;
using System.Linq;
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.AI.Considerations
{
    /// <summary>
    /// Stat preference consideration that prefers certain stat ranges over
    /// </summary>
    [DefTarget(typeof(AIStatPreferenceConsideration))]
    [UnityEngine.CreateAssetMenu(fileName = "StatPreference_AIConsiderationDef",
        menuName = "Defs/AI/Considerations/StatPreference_AIConsiderationDef")]
    [DontCreateDefaultDefInstance]
    public class AIStatPreferenceConsiderationDef : AIConsiderationDef
    {
        /// <summary>
        /// Selects which status stat is summed and compared.
        /// </summary>
        public StatType Stat;
        /// <summary>
        /// Min inverts the share, so the lowest stat scores highest; Max uses the share as it is.
        /// </summary>
        public Preference Prefer;

        public enum Preference
        {
            Min,
            Max
        }

        public enum StatType
        {
            Health,
            ActionPoints,
            WillPoints
        }
    }

    /// <summary>
    /// Stat preference consideration that prefers certain stat ranges over
    /// </summary>
    public class AIStatPreferenceConsideration : AIConsideration
    {
        private AIStatPreferenceConsiderationDef AIStatPreferenceConsiderationDef
        {
            get { return this.BaseDef as AIStatPreferenceConsiderationDef; }
        }

        public override float Evaluate(IAIActor actor, IAITarget target, object context)
        {
            string statName;
            
            // The stat is read from the target's actor, not from the evaluating actor that is
            // passed in.
            TacAITarget tacAITarget = target as TacAITarget;

            // The switch maps the enum to the stat name; a value outside the three cases throws.
            switch (AIStatPreferenceConsiderationDef.Stat)
            {
                case AIStatPreferenceConsiderationDef.StatType.ActionPoints:
                    statName = "ActionPoints";
                    break;
                case AIStatPreferenceConsiderationDef.StatType.WillPoints:
                    statName = "WillPoints";
                    break;
                case AIStatPreferenceConsiderationDef.StatType.Health:
                    statName = "Health";
                    break;
                default:
                    throw new IndexOutOfRangeException(string.Format("Invalid {0} value: {1}", "StatType",
                        AIStatPreferenceConsiderationDef.Stat));
            }

            // Every ally's stat value counts in the sum, including allies sharing the same value.
            float[] values = tacAITarget.Actor.TacticalFaction.GetAllAliveFriendlyActors<TacticalActor>(tacAITarget.Actor)
                .Select(friendly => (float) friendly.Status.GetStat(statName)).ToArray();
            // Sum of the stat over the friendly actors returned for the target's actor.
            float statSum = values.Sum();
            
            float actorStat = (float)tacAITarget.Actor.Status.GetStat(statName);
            // Example: an actor with 20 health against a friendly total of 80 gives 0.25, or 0.75
            // with Min preference.
            float p = actorStat / statSum;

            if (AIStatPreferenceConsiderationDef.Prefer == AIStatPreferenceConsiderationDef.Preference.Min)
            {
                // A smaller share becomes a larger score.
                p = 1f - p;
            }
            return p;
        }
    }
}
