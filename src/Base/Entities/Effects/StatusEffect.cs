/*
 * Applies the def's status to the target's nearest StatusComponent, crediting the Source or this
 * effect; without a StatusComponent nothing happens.
 */
using Base.Defs;
using Base.Entities.Statuses;

namespace Base.Entities.Effects
{
	public class StatusEffect : Effect
	{
		public StatusEffectDef StatusEffectDef
		{
			get
			{
				return this.Def<StatusEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			target.GameObject.GetComponentInParent<StatusComponent>()?.ApplyStatus(StatusEffectDef.StatusDef, Source ?? ((object)this), target);
		}
	}
}
