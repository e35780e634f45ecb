/*
 * Each LateUpdate, points the AimIK solver's axis along the forward direction of the nearest
 * Animator's transform, expressed in the aim transform's local space; the AimIK and Animator are
 * looked up lazily on first use.
 */
using UnityEngine;
using RootMotion.FinalIK;

namespace Base.Utils
{
	public class AimIKCharacterAiming : MonoBehaviour
	{
		private AimIK _aimIK;
		private Transform _character;

		private void Init()
		{
			_aimIK = GetComponent<AimIK>();

			if (_aimIK == null)
			{
				Debug.LogError($"AimIK is missing at {name}.", this);
			}

			var animator = GetComponentInParent<Animator>();

			if (animator)
			{
				_character = animator.transform;
			}
			else
			{
				Debug.LogWarning($"Animator is missing at {name}. AimIK might not work properly.", this);
				enabled = false;
			}
		}

		public void ForceUpdate()
		{
			// The lookup runs again whenever either reference is still missing.
			if (_aimIK == null || _character == null)
			{
				Init();
			}

			if (_character && _aimIK.enabled && _aimIK.solver.transform)
			{
				_aimIK.solver.axis = _aimIK.solver.transform.InverseTransformDirection(_character.forward);
			}
		}

        private void LateUpdate()
		{
			ForceUpdate();
		}
	}
}
