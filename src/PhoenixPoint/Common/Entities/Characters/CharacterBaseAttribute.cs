/*
 * Strength, Will and Speed, numbered 0 to 2 in order.
 */
namespace PhoenixPoint.Common.Entities.Characters
{
	public enum CharacterBaseAttribute
	{
		Strength,
		Will,
		Speed
	}
}
