/*
 * Orbits a camera rig with the mouse. Dragging yaws child 0 and pitches child 1, while the scroll
 * wheel dollies child 1's first child between the two zoom limits.
 */
using UnityEngine;

namespace PhoenixPoint.Geoscape
{
	public class SecondRotation : MonoBehaviour
	{
		public float HorizontalSpeed = 20f;

		public float VerticalSpeed = 20f;

		public float ZoomInConstrain = 2.5f;

		public float ZoomOutConstrain = 6.5f;

		private void OnMouseDrag()
		{
			float mouseX = Input.GetAxis("Mouse X");
			float mouseY = Input.GetAxis("Mouse Y");
			// Mathf.Deg2Rad is degrees-to-radians, so one axis unit turns the child by Speed times
			// that factor in degrees.
			float yawStep = mouseX * HorizontalSpeed * Mathf.Deg2Rad;
			float pitchStep = mouseY * VerticalSpeed * Mathf.Deg2Rad;
			base.transform.GetChild(0).Rotate(Vector3.up, 0f - yawStep);
			base.transform.GetChild(1).Rotate(Vector3.left, pitchStep);
			// Rewrites world angles from the clamped local pitch, keeping it within 10–80 degrees
			// and zeroing y and z after every drag.
			base.transform.GetChild(1).transform.eulerAngles = new Vector3(Mathf.Clamp(base.transform.GetChild(1).transform.localEulerAngles.x, 10f, 80f), 0f, 0f);
		}

		private void Update()
		{
			// Scrolling moves the object only while local z lies within [-ZoomOutConstrain,
			// -ZoomInConstrain], which is -6.5 to -2.5 with the defaults.
			if (base.transform.GetChild(1).GetChild(0).localPosition.z <= 0f - ZoomInConstrain && base.transform.GetChild(1).GetChild(0).localPosition.z >= 0f - ZoomOutConstrain)
			{
				base.transform.GetChild(1).GetChild(0).Translate(Vector3.forward * Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime);
			}
			if (base.transform.GetChild(1).GetChild(0).localPosition.z > 0f - ZoomInConstrain)
			{
				// An overshoot snaps back to the limit with y set equal to z, for example (0,
				// -2.5, -2.5).
				base.transform.GetChild(1).GetChild(0).localPosition = new Vector3(0f, 0f - ZoomInConstrain, 0f - ZoomInConstrain);
			}
			if (base.transform.GetChild(1).GetChild(0).localPosition.z < 0f - ZoomOutConstrain)
			{
				base.transform.GetChild(1).GetChild(0).localPosition = new Vector3(0f, 0f - ZoomOutConstrain, 0f - ZoomOutConstrain);
			}
		}
	}
}
