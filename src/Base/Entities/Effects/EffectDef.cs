/*
 * Base def for effects: holds the application conditions and checks them before an effect runs.
 */
using System.Linq;
using Base.Defs;
using Base.Entities.Effects.ApplicationConditions;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Entities.Effects
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class EffectDef : BaseDef
	{
		public EffectConditionDef[] ApplicationConditions;

		public bool ConditionsMet(EffectTarget target)
		{
			// All conditions must pass. The loop stops at the first failure, so later conditions
			// are not evaluated; an empty array passes.
			EffectConditionDef[] applicationConditions = ApplicationConditions;
			foreach (EffectConditionDef effectConditionDef in applicationConditions)
			{
				if (!effectConditionDef.ConditionMet(target))
				{
					return false;
				}
			}
			return true;
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			// Logs an error when any condition slot is null.
			if (ApplicationConditions != null && ApplicationConditions.Any( delegate(EffectConditionDef ac)
			{
				return ac == null;
			}))
			{
				Debug.LogError(base.name + " has empty ApplicationCondition!", this);
			}
		}
	}
}
