/*
 * Camera update callback that receives the delta time, the update count and the camera rig.
 */
namespace com.ootii.Cameras
{
	public delegate void CameraUpdateEvent(float rDeltaTime, int rUpdateCount, BaseCameraRig rCamera);
}
