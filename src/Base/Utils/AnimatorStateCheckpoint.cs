/*
 * A state machine behaviour holding a named flag that it only ever clears, once the state passes
 * 90% of its normalized time or when the state exits.
 */
using UnityEngine;

namespace Base.Utils
{
	public class AnimatorStateCheckpoint : StateMachineBehaviour
	{
		public string Name = "";
		public bool ActiveCheckpoint = false;
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (stateInfo.normalizedTime > 0.9f)
			{
				ActiveCheckpoint = false;
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			ActiveCheckpoint = false;
		}
	}
}
