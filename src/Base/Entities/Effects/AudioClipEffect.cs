/*
 * Posts a Wwise event on the target's GameObject unless the target is only a damage prediction.
 */
using AK.Wwise;
using Base.Defs;
using PhoenixPoint.Tactical.Entities.Effects;

namespace Base.Entities.Effects
{
	public class AudioClipEffect : Effect
	{
		public AudioClipEffectDef AudioClipEffectDef
		{
			get
			{
				return this.Def<AudioClipEffectDef>();
			}
		}

		public Event AudioEvent
		{
			get
			{
				return AudioClipEffectDef.AudioEvent;
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			if (!this.IsSimulation(target))
			{
				if (AudioEvent.IsValid())
				{
					AudioEvent.Post(target?.GameObject);
				}
				base.OnApply(target);
			}
		}

		public override bool IsSimulation(EffectTarget target)
		{
			// A target counts as simulated when its Param is DamageEffect.Params with a non-null
			// Predictor; any other Param, or none, counts as real.
			DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
			return ((param != null) ? param.Predictor : null) != null;
		}
	}
}
