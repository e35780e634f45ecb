/*
 * Adds each configured stat modification to the target's nearest StatusComponent in a parent.
 */
using Base.Defs;
using Base.Entities.Statuses;

namespace Base.Entities.Effects
{
	public class StatsModifyEffect : Effect
	{
		public StatsModifyEffectDef StatsModifyEffectDef
		{
			get
			{
				return this.Def<StatsModifyEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			base.OnApply(target);
			StatusComponent componentInParent = target.GameObject.GetComponentInParent<StatusComponent>();
			// A target with no StatusComponent in its parents is skipped without any message.
			if (!(componentInParent == null))
			{
				foreach (StatModification statModification in StatsModifyEffectDef.StatModifications)
				{
					componentInParent.AddStatModification(statModification);
				}
			}
		}
	}
}
