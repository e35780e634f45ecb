/*
 * Runs in edit mode too, clamping AimIKWeight to 0..1 every frame, writing the clamped value back
 * to the field, and pushing it to the solver of the AimIK found in Awake.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace UnityTools
{
    [ExecuteInEditMode]
    public class SetAimIKWeight : MonoBehaviour
    {
        public float AimIKWeight = 1;
        private AimIK _aimIK;

        private void Awake()
        {
            _aimIK = GetComponent<AimIK>();
        }

        private void Update()
        {
            AimIKWeight = Mathf.Clamp(AimIKWeight, 0, 1);
            _aimIK.solver.IKPositionWeight = AimIKWeight;
        }
    }
}
