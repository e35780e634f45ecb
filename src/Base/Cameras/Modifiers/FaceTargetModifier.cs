/*
 * After activation, turns the object every frame to face the focus midpoint of the action camera's
 * director parameters; Deactivate does not stop this loop.
 */
using System.Collections;
using Cinemachine.Utility;
using UnityEngine;

namespace Base.Cameras.Modifiers
{
	public class FaceTargetModifier : MonoBehaviour, ICameraModifier
	{
		public ActionCamFocusDef FocusData;

		public void Activate(ActionCam actionCam)
		{
			StartCoroutine(FaceTarget(actionCam));
		}

		public void Deactivate()
		{
		}

		private IEnumerator FaceTarget(ActionCam actionCam)
		{
			while (true)
			{
				Vector3 dir = FocusData.GetMidPoint(actionCam.DirectorParams) - transform.position;
				// A zero direction is skipped because LookRotation needs a non-zero vector.
				if (!dir.AlmostZero())
				{
					transform.rotation = Quaternion.LookRotation(dir);
				}

				yield return null;
			}
		}
	}
}
