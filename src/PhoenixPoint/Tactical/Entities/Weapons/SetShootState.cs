/*
 * Raises an animation event carrying the ShootState name on the animator's AnimEventReceiver.
 * TimeToFire selects whether this happens when the animator state is entered or when it is exited.
 */
using Base.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    public class SetShootState : StateMachineBehaviour
    {
        public TimeToFire TimeToFire;
        public ShootState ShootState;

        private AnimEventReceiver _animEvents;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The receiver is looked up only here, so exit firing depends on OnStateEnter having
            // run first for this state.
            _animEvents = animator.GetComponent<AnimEventReceiver>();
            if (TimeToFire == TimeToFire.EnterState)
            {
                _animEvents.OnAnimEvent(new AnimationEvent()
                {
                    stringParameter = ShootState.ToString()
                });
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // With ExitState, the event is delayed until the state finishes, using the receiver
            // that was cached on entry.
            if (TimeToFire == TimeToFire.ExitState)
            {
                _animEvents.OnAnimEvent(new AnimationEvent()
                {
                    stringParameter = ShootState.ToString()
                });
            }
        }
    }
}
