/*
 * Argument kinds for a cheat entry, with the explicit values 0, 2, 4 and 8.
 */
namespace UnityTools.AnvilCheats
{
	public enum AnvilArgumentType
	{
		GenericValue = 0,
		Bool = 2,
		NumericInput = 4,
		DefTypeCollection = 8
	}
}
