// Stand-in of the Unity engine's StateMachineBehaviour: a script on an animator state; the Animator runs its own copy of each of its controller's behaviours as its states are entered, played and left.
using UnityEngine.Animations;

namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash, AnimatorControllerPlayable controller) { }
    }
}
