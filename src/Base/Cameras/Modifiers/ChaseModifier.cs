/*
 * After activation, moves the object every frame to the focus midpoint plus the local position it
 * had on activation; Deactivate does not stop this coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Base.Cameras.Modifiers
{
	public class ChaseModifier : MonoBehaviour, ICameraModifier
	{
		public ActionCamFocusDef FocusData;

		public void Activate(ActionCam actionCam)
		{
			StartCoroutine(Chase(actionCam, transform.localPosition));
		}

		public void Deactivate()
		{
		}

		private IEnumerator Chase(ActionCam actionCam, Vector3 offset)
		{
			while (true)
			{
				Vector3 position = FocusData.GetMidPoint(actionCam.DirectorParams);
				transform.position = position;
				transform.position += offset;
				yield return null;
			}
		}
	}
}
