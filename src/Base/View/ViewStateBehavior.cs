/*
 * Animator state behaviour that, on state machine entry, finds the current level's GameView and
 * exposes it through View.
 */
using UnityEngine;
using Base.Core;
using Base.Levels;

namespace Base.View
{
	public class ViewStateBehavior : StateMachineBehaviour
	{
		public GameView View { get; protected set; }

		public override void OnStateMachineEnter(Animator animator,
		                                         int stateMachinePathHash,
		                                         UnityEngine.Animations.AnimatorControllerPlayable controller)
		{
			// Looked up on every entry, so a new level's view replaces the old one.
			View = GameUtl.Game().GetComponent<Game>().CurrentLevel.GetComponent<GameView>();

			base.OnStateMachineEnter(animator, stateMachinePathHash, controller);
		}
	}
}
