/*
 * Base for conditions that decide whether an effect applies, with a shared helper that compares a
 * value against a threshold.
 */
using Base.Defs;
using Base.Utils.Maths;

namespace Base.Entities.Effects.ApplicationConditions
{
	public abstract class EffectConditionDef : BaseDef
	{
		public abstract bool ConditionMet(EffectTarget target);

		/// <summary>
		/// Wraps the actor's GameObject in a fresh target with default position and rotation and no
		/// Param.
		/// </summary>
		public virtual bool ConditionMet(ActorComponent actorComponent)
		{
			EffectTarget effectTarget = new EffectTarget
			{
				Object = actorComponent.gameObject
			};
			return ConditionMet(effectTarget);
		}

		protected static bool ThresholdSatisfied(ThresholdCondition thresholdCondition, float valueToCheck, float threshold)
		{
			// Each comparison is passed the tolerance 1e-05f; an unlisted enum value gives false.
			switch (thresholdCondition)
			{
			case ThresholdCondition.Equals:
				return Utl.Equals(valueToCheck, threshold, 1e-05f);
			case ThresholdCondition.LesserThan:
				return Utl.LesserThan(valueToCheck, threshold, 1e-05f);
			case ThresholdCondition.GreaterThan:
				return Utl.GreaterThan(valueToCheck, threshold, 1e-05f);
			case ThresholdCondition.LesserThanOrEqualTo:
				return Utl.LesserThanOrEqualTo(valueToCheck, threshold, 1e-05f);
			case ThresholdCondition.GreaterThanOrEqualTo:
				return Utl.GreaterThanOrEqualTo(valueToCheck, threshold, 1e-05f);
			default:
				return false;
			}
		}
	}
}
