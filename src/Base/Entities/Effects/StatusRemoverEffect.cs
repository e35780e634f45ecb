/*
 * Unapplies every status returned for the configured name from the target's StatusComponent.
 */
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;

namespace Base.Entities.Effects
{
	public class StatusRemoverEffect : Effect
	{
		public StatusRemoverEffectDef StatusRemoverEffectDef
		{
			get
			{
				return this.Def<StatusRemoverEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			base.OnApply(target);
			StatusComponent componentInParent = target.GameObject.GetComponentInParent<StatusComponent>();
			if (!(componentInParent == null))
			{
				// Copied to an array first so the loop walks a fixed list while statuses are being
				// removed.
				Status[] statusesToRemove = componentInParent.GetStatusesByName(StatusRemoverEffectDef.StatusToRemove).ToArray();
				foreach (Status status in statusesToRemove)
				{
					componentInParent.UnapplyStatus(status);
				}
			}
		}
	}
}
