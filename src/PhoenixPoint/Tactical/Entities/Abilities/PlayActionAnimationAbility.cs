using Base.Core;
using Base.Entities;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	/// <summary>
	/// Simple animation-playing ability that plays the actor's action
	/// animation and waits for it to end.
	/// </summary>
	public class PlayActionAnimationAbility : TacticalAbility
	{
		public PlayActionAnimationAbilityDef PlayAnimationAbilityDef => (PlayActionAnimationAbilityDef)base.BaseDef;

		public override bool HasValidTargets => true;


		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			PlayAction(PlayAnimationCrt, parameter);
		}


		/// <summary>
		/// ForceViewInWaitingState = ShouldForceViewInWaitingState
		/// </summary>
		public override void AbilityAdded()
		{
			base.AbilityAdded();

			// The double negation reduces to the flag itself, so the forced waiting state is set
			// only when the def asks for it and is never cleared here.
			if (!(!PlayAnimationAbilityDef.AlwaysForceViewInWaitingState))
			{
				ShouldForceViewInWaitingState = true;
			}
		}


		/// <summary>
		/// Re-apply the forced waiting state once the action has ended.
		/// </summary>
		/// <param name="action"></param>
		protected override void OnPlayingActionEnd(PlayingAction action)
		{
			base.OnPlayingActionEnd(action);

			// Base handling may reset the forced waiting state, so it is applied again after the
			// base call.
			if (!(!PlayAnimationAbilityDef.AlwaysForceViewInWaitingState))
			{
				ShouldForceViewInWaitingState = true;
			}
		}


		private IEnumerator<NextUpdate> PlayAnimationCrt(PlayingAction action)
		{
			// The def decides whether the default action clip is overridden; the coroutine then
			// blocks until the animation finishes.
			yield return Timing.Call(DoActionAnimation(PlayAnimationAbilityDef.OverrideDefaultActionAnimation));
			yield return Timing.Call(WaitForActionAnimationEnd());
		}
	}
}
