/*
 * Which side of the screen a tutorial popup appears on, with Right as the default zero.
 */
namespace PhoenixPoint.Tactical.Tutorial
{
	public enum PopupScreenPosition
	{
		Right,
		Left
	}
}
