/*
 * Spreads an effect over many targets: ApplicationStart runs first, then ApplyToSingleTarget for
 * each target that GetSingleTargets yields, then ApplicationComplete, each given the original
 * target.
 */
using System.Collections.Generic;
using Base.Defs;

namespace Base.Entities.Effects
{
	public class MultiTargetEffect : Effect
	{
		public MultiTargetEffectDef MultiTargetEffectDef
		{
			get
			{
				return this.Def<MultiTargetEffectDef>();
			}
		}

		public virtual void ApplyToSingleTarget(EffectTarget multiTarget, EffectTarget singleTarget)
		{
			Apply(MultiTargetEffectDef.SingleTargetEffect, singleTarget, Source ?? ((object)this));
		}

		/// <summary>
		/// Yields nothing, so a subclass must override this for any single target to be reached.
		/// </summary>
		public virtual IEnumerable<EffectTarget> GetSingleTargets(EffectTarget target)
		{
			yield break;
		}

		public virtual void ApplicationStart(EffectTarget target)
		{
		}

		public virtual void ApplicationComplete(EffectTarget target)
		{
		}

		protected override void OnApply(EffectTarget target)
		{
			ApplicationStart(target);
			foreach (EffectTarget singleTarget in GetSingleTargets(target))
			{
				ApplyToSingleTarget(target, singleTarget);
			}
			ApplicationComplete(target);
		}
	}
}
