using Base;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    /// <summary>
    /// Animation/state machine script to syncthe animator speed of this state machine and another object
    /// </summary>
    public class SyncOtherAnimatorSpeed : StateMachineBehaviour
    {
        public string AnimatorObjectName;
        private Animator _otherAnimator;

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_otherAnimator)
            {
                // Looked up once, then cached, because the child search walks the hierarchy.
                _otherAnimator = UnityUtil.FindTransformInChildren(animator.transform, AnimatorObjectName).GetComponent<Animator>();
            }

            _otherAnimator.speed = animator.speed;
        }
    }
}
