/*
 * Moves status stats by a fraction of their maximum on the target's nearest StatusComponent in a
 * parent, clamped to each stat's range.
 */
using Base.Defs;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace Base.Entities.Effects
{
	public class ModifyStatusStatRatioEffect : Effect
	{
		public ModifyStatusStatRatioEffectDef ModifyStatusStatRatioEffectDef
		{
			get
			{
				return this.Def<ModifyStatusStatRatioEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			base.OnApply(target);
			StatusComponent componentInParent = target.GameObject.GetComponentInParent<StatusComponent>();
			if (!(componentInParent == null))
			{
				ModifyStatusStatRatioEffectDef.StatusStatRatioModification[] modifications = ModifyStatusStatRatioEffectDef.Modifications;
				foreach (ModifyStatusStatRatioEffectDef.StatusStatRatioModification statusStatRatioModification in modifications)
				{
					// If a named stat is missing or is not a StatusStat, the loop ends and the
					// remaining modifications are not applied.
					StatusStat statusStat = componentInParent.StatsRepo.GetStat(statusStatRatioModification.StatName, default(StatHolder)) as StatusStat;
					if (statusStat == null)
					{
						break;
					}
					// Example: value 30, Max 100 and ModificationValue -0.5 give 30 - 50 = -20,
					// which is then clamped to Min.
					float value = (float)statusStat + statusStatRatioModification.ModificationValue * (float)statusStat.Max;
					statusStat.Set(Mathf.Clamp(value, (float)statusStat.Min, (float)statusStat.Max), true);
				}
			}
		}
	}
}
