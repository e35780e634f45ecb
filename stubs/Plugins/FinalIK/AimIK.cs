// Stand-in of Final IK's aim solver (RootMotion.FinalIK): a plain component that keeps its weight,
// target, aimed transform and axis, and solves nothing. Its bones can store their local pose and be
// put back to it.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class AimIK : MonoBehaviour
	{
		public IKSolverAim solver = new IKSolverAim();

		/// <summary>
		/// Solving is left to the caller's timing; the stand-in has nothing to solve.
		/// </summary>
		public void UpdateSolverExternal()
		{
		}
	}

	[Serializable]
	public class IKSolverAim
	{
		public float IKPositionWeight = 1f;
		public Transform target;
		/// <summary>
		/// The transform that is aimed at the target, along axis (local to it).
		/// </summary>
		public Transform transform;
		public Vector3 axis = Vector3.forward;
		public Bone[] bones = new Bone[0];

		/// <summary>
		/// Puts every bone back to the local pose it stored last.
		/// </summary>
		public void FixTransforms()
		{
			foreach (Bone bone in bones)
				bone.FixTransform();
		}

		[Serializable]
		public class Bone
		{
			public Transform transform;
			public float weight = 1f;

			private Vector3 _defaultLocalPosition;
			private Quaternion _defaultLocalRotation;
			private bool _stored;

			public void StoreDefaultLocalState()
			{
				if (transform == null)
					return;
				_defaultLocalPosition = transform.localPosition;
				_defaultLocalRotation = transform.localRotation;
				_stored = true;
			}

			public void FixTransform()
			{
				if (transform == null || !_stored)
					return;
				transform.localPosition = _defaultLocalPosition;
				transform.localRotation = _defaultLocalRotation;
			}
		}
	}
}
