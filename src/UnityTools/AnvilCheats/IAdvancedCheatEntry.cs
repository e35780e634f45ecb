/*
 * An advanced cheat with a menu label, a console command, a flag to keep its arguments open, and a
 * method returning its argument list.
 */
using System.Collections.Generic;
namespace UnityTools.AnvilCheats
{
	public interface IAdvancedCheatEntry
	{
		string MenuItem { get; }

		string ConsoleCommand { get; }

		bool KeepArgumentsOpen { get; }

		List<AnvilCheatArgument> GetArguments();
	}
}
