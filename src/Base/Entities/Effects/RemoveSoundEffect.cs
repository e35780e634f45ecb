/*
 * Destroys every PlaySound component under the effect's Source, except during damage prediction.
 */
using Base.Audio;
using Base.Defs;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;

namespace Base.Entities.Effects
{
	public class RemoveSoundEffect : Effect
	{
		public RemoveSoundEffectDef RemoveSoundEffectDef
		{
			get
			{
				return this.Def<RemoveSoundEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			if (this.IsSimulation(target))
			{
				return;
			}
			base.OnApply(target);
			// Source must be a non-null Component, or this line throws.
			PlaySound[] componentsInChildren = ((Component)Source).GetComponentsInChildren<PlaySound>();
			foreach (Object @object in componentsInChildren)
			{
				Object.Destroy(@object);
			}
		}

		public override bool IsSimulation(EffectTarget target)
		{
			DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
			// Same prediction test as AudioClipEffect: a DamageEffect.Params with a Predictor.
			return ((param != null) ? param.Predictor : null) != null;
		}
	}
}
