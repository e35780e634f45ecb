/*
 * Mouse buttons in the order Left 0, Right 1 and Middle 2.
 */
namespace SETUtil.Common.Types
{
	public enum MouseButton
	{
		Left,
		Right,
		Middle
	}
}
