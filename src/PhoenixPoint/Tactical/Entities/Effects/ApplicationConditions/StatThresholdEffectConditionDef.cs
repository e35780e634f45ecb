/*
 * Lets an effect apply when a named stat of the actor passes a threshold comparison, against
 * either an absolute value or a fraction of the stat's maximum.
 */
using Base.Defs;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class StatThresholdEffectConditionDef : TacActorEffectConditionDef {
		public ThresholdCondition ThresholdCondition;

		public string StatName = "";

		public float Value;

		public bool ValueAsFractionOfMax;

        protected override bool ActorChecks(TacticalActorBase actor)
		{
			BaseStat stat = actor.Status.GetStat(StatName);
			// A stat name the actor does not have fails the condition.
			if (stat == null)
			{
				return false;
			}
			if (!ValueAsFractionOfMax)
			{
				return EffectConditionDef.ThresholdSatisfied(ThresholdCondition, stat.Value, Value);
			}

			// Fraction mode needs a StatusStat with a maximum, and any other stat fails; for
			// example, Value 0.5 with Max 20 compares the stat against 10.
			return stat is StatusStat statusStat && EffectConditionDef.ThresholdSatisfied(ThresholdCondition, statusStat.Value, Value * (float)statusStat.Max);
		}
	}
}
