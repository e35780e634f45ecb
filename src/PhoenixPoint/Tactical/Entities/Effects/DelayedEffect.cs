/*
 * Applies the wrapped EffectDef to the same target and source after SecondsDelay, as a coroutine
 * on the tactical level's timing. It applies at once during simulation, or when CheckParam is on
 * and the param is a bool false. Nothing at all happens while no turn is playing.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
namespace PhoenixPoint.Tactical.Entities.Effects
{

	public class DelayedEffect : Effect
	{
		public DelayedEffectDef DelayedEffectDef => this.Def<DelayedEffectDef>();


		protected override void OnApply(EffectTarget target)
		{
			TacticalLevelController levelController = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
			if (!levelController.TurnIsPlaying)
			{
				return;
			}
			if (IsSimulation(target) || (DelayedEffectDef.CheckParam && target.Param is bool && !(bool)target.Param))
			{
				Apply(this.DelayedEffectDef.EffectDef, target, base.Source);
			}
			else
			{
				levelController.Timing.Start(DelayedApply(target), null);
			}
		}

		public IEnumerator<NextUpdate> DelayedApply(EffectTarget target)
		{
			yield return NextUpdate.Seconds(DelayedEffectDef.SecondsDelay);
			Apply(DelayedEffectDef.EffectDef, target, Source);
		}
	}
}
