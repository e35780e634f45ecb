/*
 * Passes by chance: each call draws a float in [Min, Max] and compares it with ThresholdValue.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Entities.Effects.ApplicationConditions
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class RandomValueEffectConditionDef : EffectConditionDef
	{
		public ThresholdCondition ThresholdCondition = ThresholdCondition.GreaterThanOrEqualTo;

		public float Min;

		public float Max = 1f;

		public float ThresholdValue = 0.5f;

		public override bool ConditionMet(EffectTarget target)
		{
			// With the defaults 0, 1, 0.5 and GreaterThanOrEqualTo, about half of all calls pass.
			float valueToCheck = Random.Range(Min, Max);
			return ThresholdSatisfied(ThresholdCondition, valueToCheck, ThresholdValue);
		}
	}
}
