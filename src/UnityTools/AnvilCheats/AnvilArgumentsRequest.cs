/*
 * Delegate that takes no input and returns a list of cheat arguments on demand.
 */
using System.Collections.Generic;
namespace UnityTools.AnvilCheats
{
	public delegate List<AnvilCheatArgument> AnvilArgumentsRequest();
}
