/*
 * Exposes a GameTagsList through a read-only GameTags property.
 */
namespace PhoenixPoint.Common.Entities.GameTags
{
	public interface IGameTagsProvider
	{
		GameTagsList GameTags { get; }
	}
}
