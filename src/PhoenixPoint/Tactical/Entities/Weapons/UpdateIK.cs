/*
 * Blends the actor's aim IK weight across an animator state. When increasing, the weight rises
 * from 0 to 1 by the time the clip's ShootShot event fires; otherwise it falls from 1 to 0 across
 * the whole state. Entering the state finds the event time and the actor, updates apply the weight
 * every frame, and exit sets the end value.
 */
using Base;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    /// <summary>
    /// Animation/state machine script to update the aim IK weights based on animation progress.
    /// </summary>
    public class UpdateIK : StateMachineBehaviour
    {
        public bool IncreaseWeight = true;
        private float _targetTime = 1.0f;

        private TacticalActor _tacticalActor;

        private void SetIKWeight(float normalizedTime)
        {
            // Nothing changes when no equipment is selected or the selected equipment doesn't use
            // aim IK.
            if (_tacticalActor.Equipments.SelectedEquipment == null || !_tacticalActor.Equipments.SelectedEquipment.EquipmentDef.UseAimIK)
            {
                return;
            }

            normalizedTime = Mathf.Clamp01(normalizedTime);

            if (!IncreaseWeight)
            {
                // When decreasing, _targetTime stays 1, so the weight is 1 minus progress, and
                // progress 0.3 gives 0.7.
                normalizedTime = Mathf.Max(_targetTime - normalizedTime, 0f);
            }

            // Lerp clamps its factor, so the weight holds at 1 after the target time. For example,
            // with the shot at 0.5 the target becomes 0.49, and progress 0.245 gives a weight of
            // 0.5.
            float weight = Mathf.Lerp(0f, 1f, normalizedTime / _targetTime);
            if (_tacticalActor.AimIK.enabled)
            {
                _tacticalActor.AimIK.solver.IKPositionWeight = weight;
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // get aim time from shoot event
            if (IncreaseWeight)
            {
                var clip = animator.GetCurrentAnimatorClipInfo(layerIndex)[0].clip;
                // A negative result means the clip has no such event. The clip of the next state
                // is then tried, which covers states entered during a transition, and the full
                // state length is the last fallback.
                _targetTime = UnityUtil.GetEventTime(clip, "OnAnimEvent", "ShootShot");
                if (_targetTime < 0f)
                {
                    clip = animator.GetNextAnimatorClipInfo(layerIndex)[0].clip;
                    _targetTime = UnityUtil.GetEventTime(clip, "OnAnimEvent", "ShootShot");

                    if (_targetTime < 0f)
                    {
                        _targetTime = 1f;
                    }
                }

                // A real event time is pulled earlier by 0.01, so the weight is already 1 when the
                // shot fires.
                if (_targetTime != 1f)
                {
                    _targetTime -= 0.01f; // we want to reach 1 before the shot is fired, so we can calculate the tragectory fully
                }
            }

            // The actor is found before the first SetIKWeight call, which needs it.
            _tacticalActor = TacUtil.GetActorFromTransform<TacticalActor>(animator.transform);

            SetIKWeight(stateInfo.normalizedTime);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Exit sets the end value: 1 when increasing and 0 when decreasing.
            SetIKWeight(1f);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetIKWeight(stateInfo.normalizedTime);
        }
    }
}
