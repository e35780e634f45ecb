/*
 * Late-update callback that receives the controller, the delta time and an update index.
 */
namespace com.ootii.Actors
{
	public delegate void ControllerLateUpdateDelegate(ICharacterController rController, float rDeltaTime, int rUpdateIndex);
}
