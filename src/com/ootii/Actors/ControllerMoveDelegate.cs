/*
 * Move callback whose ref position and rotation let a handler change the controller's final pose.
 */
using UnityEngine;
namespace com.ootii.Actors
{
	public delegate void ControllerMoveDelegate(ICharacterController rController, ref Vector3 rFinalPosition, ref Quaternion rFinalRotation);
}
