/*
 * Animator state behaviour that counts loops of a firing state and fires the "BreakLoop" trigger
 * once the shots in the "ShotsNumber" parameter, minus ShotsAlreadyDone, are used up.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    public class FireLoop : StateMachineBehaviour
    {
        private float _lastLoop;
        private int _shotsRemaining;

        public int ShotsAlreadyDone;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _shotsRemaining = animator.GetInteger("ShotsNumber") - ShotsAlreadyDone;
            // Using -1 makes the first update count as loop 0.
            _lastLoop = -1f;
        }


        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }


        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            float loopCount = Mathf.Floor(stateInfo.normalizedTime);
            if (loopCount == _lastLoop)
            {
                return;
            }
            _lastLoop = loopCount;
            // With ShotsNumber 3 and ShotsAlreadyDone 1, loops 0 and 1 consume the two shots and
            // loop 2 breaks. Zero or negative counts break on the first update.
            if (_shotsRemaining <= 0)
            {
                animator.SetTrigger("BreakLoop");
                return;
            }
            _shotsRemaining--;
        }
    }
}
