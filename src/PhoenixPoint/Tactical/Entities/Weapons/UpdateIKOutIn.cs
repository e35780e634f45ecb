using Base.Entities.Animations;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    /// <summary>
    /// An alternative script to the normal UpdateIK script.
    /// </summary>
    public class UpdateIKOutIn : StateMachineBehaviour
    {
        /// <summary>
        /// the time the system should spend reducing the IK target out based on the animation progress
        /// </summary>
        public float FadeOutTime = 0.1f;

        /// <summary>
        /// the time the system should spend increasing the IK target in based on the animation progress
        /// </summary>
        public float FadeInTime = 0.15f;

        private TacticalActor _tacticalActor;
        private bool _IKTargetRefreshed;

        /// <summary>
        /// Three phases: fade out over the first FadeOutTime of progress, hold at 0, then fade in
        /// over the last FadeInTime. For example, with 0.1 and 0.15, progress 0.05 gives 0.5 and
        /// progress 0.925 gives 0.5.
        /// </summary>
        private void SetIKWeight(float normalizedTime)
        {
            normalizedTime = Mathf.Clamp01(normalizedTime);
            float weight = 0f;
            if (normalizedTime < FadeOutTime)
            {
                weight = 1f - normalizedTime / FadeOutTime;
            }
            else if (normalizedTime < 1f - FadeInTime)
            {
                // The IK target is refreshed once per state entry, while the weight is at zero, so
                // the new target shows up as it fades in.
                if (!_IKTargetRefreshed)
                {
                    _IKTargetRefreshed = true;
                    _tacticalActor.AnimEvents.OnAnimEvent(new AnimationEvent()
                    {
                        stringParameter = "IKRefresh"
                    }); ;
                }

                weight = 0f;
            }
            else
            {
                weight = 1f - (1f - normalizedTime) / FadeInTime;
            }

            if (_tacticalActor.AimIK.enabled)
            {
                _tacticalActor.AimIK.solver.IKPositionWeight = weight;
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _IKTargetRefreshed = false;
            _tacticalActor = TacUtil.GetActorFromTransform<TacticalActor>(animator.transform);

            SetIKWeight(stateInfo.normalizedTime);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetIKWeight(1f);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetIKWeight(stateInfo.normalizedTime);
        }
    }
}
