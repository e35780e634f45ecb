/*
 * Applies every child effect def to the same target, passing on its own Source, or itself if it
 * has none.
 */
using System.Linq;
using Base.Defs;

namespace Base.Entities.Effects
{
	public class MultiEffect : Effect
	{
		public MultiEffectDef MultiEffectDef
		{
			get
			{
				return this.Def<MultiEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			if (MultiEffectDef.PreconsiderApplicationConditions)
			{
				// All conditions are tested before any child runs; each selected child is tested
				// again inside Apply and must pass both times.
				EffectDef[] applicableEffects = (from e in MultiEffectDef.EffectDefs
					where e.ConditionsMet(target)
					select e).ToList().ToArray();
				foreach (EffectDef effectDef in applicableEffects)
				{
					Apply(Repo, effectDef, target, Source ?? ((object)this));
				}
				return;
			}
			EffectDef[] effectDefs = MultiEffectDef.EffectDefs;
			foreach (EffectDef effectDef in effectDefs)
			{
				Apply(Repo, effectDef, target, Source ?? ((object)this));
			}
		}
	}
}
