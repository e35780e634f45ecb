/*
 * A cheat menu parent exposing its child items and its peer items as lists.
 */
using System.Collections.Generic;
namespace UnityTools.AnvilCheats
{
	public interface IAnvilCheatMenuItemParent
	{
		List<AnvilCheatMenuItem> ChildrenItems { get; }

		List<AnvilCheatMenuItem> PeerItems { get; }
	}
}
