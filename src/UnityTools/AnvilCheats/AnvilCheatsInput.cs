/*
 * Navigation inputs for the cheat menu, with None as the default zero.
 */
namespace UnityTools.AnvilCheats
{
	public enum AnvilCheatsInput
	{
		None,
		Up,
		Down,
		Left,
		Right,
		Cancel,
		Action
	}
}
