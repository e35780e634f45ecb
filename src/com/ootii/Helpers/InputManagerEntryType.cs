/*
 * Input manager entry kinds: key or mouse button, mouse movement, and joystick axis.
 */
namespace com.ootii.Helpers
{
	public enum InputManagerEntryType
	{
		KEY_MOUSE_BUTTON,
		MOUSE_MOVEMENT,
		JOYSTICK_AXIS
	}
}
