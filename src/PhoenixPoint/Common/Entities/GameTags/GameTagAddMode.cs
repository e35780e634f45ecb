/*
 * Two modes for adding a tag when an exclusive one exists.
 */
namespace PhoenixPoint.Common.Entities.GameTags
{
	public enum GameTagAddMode
	{
		ErrorOnExistingExclusive,
		ReplaceExistingExclusive
	}
}
