/*
 * Extension that copies an advanced cheat's menu path, console command, keep-open flag and
 * argument provider into a new AnvilCheatEntry.
 */
namespace UnityTools.AnvilCheats
{
	public static class AdvancedCheatEntryExtend
	{
		public static AnvilCheatEntry ToAnvilCheatEntry(this IAdvancedCheatEntry ace)
		{
			return new AnvilCheatEntry()
			{
				MenuItem = ace.MenuItem,
				ConsoleCommand = ace.ConsoleCommand,
				KeepArgumentsOpen = ace.KeepArgumentsOpen,
				GetArguments = ace.GetArguments
			};
		}
	}
}
