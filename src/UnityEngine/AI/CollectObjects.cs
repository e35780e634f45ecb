/*
 * Which objects to collect for navigation: all of them, those in a volume, or children.
 */
namespace UnityEngine.AI
{
	public enum CollectObjects
	{
		All,
		Volume,
		Children
	}
}
