using UnityEngine;

public class WheelRoller : MonoBehaviour {

	//Attached to the wheel body of this game object, should be the actual body of where the wheel is contacting the ground plane
	public GameObject ContactPoint;

	//Initial position of the wheel to calculate the vector direction wheel is spinning
	Vector3 _prevPos;

	//current amount it has spun depending on movement direction
	private float _radians = 0;

	void Start () {
		if (! ContactPoint) {
			Debug.LogWarning("No Contact Point assigned to script.");
		}
		
		_prevPos = transform.position;
	}
	
	void LateUpdate () {
		//makes sure contact point is not null
		if (ContactPoint) {

			//distance from current position to contact point
			Vector3 radiusPos = transform.position;
			// Assumes ContactPoint is offset from the pivot; a zero radius would make the division
			// below produce infinity or NaN.
			float radius = (ContactPoint.transform.position - radiusPos).magnitude;

			Vector3 rotateAxis = Vector3.Cross(transform.forward, -Vector3.up);
		
			Vector3 moveDir = radiusPos - _prevPos;
			// Arc length over radius gives the roll angle, e.g. moving 0.5 along the axis with
			// radius 0.25 adds 2 radians.
			_radians -= Vector3.Dot(rotateAxis, moveDir) / radius;

			// To make sure the wheel doesnt rotate in another axis (due to dashes)
			float rotX = transform.localEulerAngles.x;
			float rotY = transform.localEulerAngles.y;
			// Z is reset before rotating because the accumulated angle is applied fresh each
			// frame.
			transform.localEulerAngles = new Vector3(rotX, rotY, 0);

			transform.Rotate(Vector3.forward * Mathf.Rad2Deg * _radians);

			_prevPos = radiusPos;
		}
	}
}
