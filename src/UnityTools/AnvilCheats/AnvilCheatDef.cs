/*
 * Def asset, creatable from the asset menu, that stores one cheat entry and hands out a new
 * AnvilCheatEntry built from it.
 */
using Base.Defs;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
	[CreateAssetMenu(fileName = "New_AnvilCheatDef", menuName = "Defs/Tools/Anvil Cheat")]
	public class AnvilCheatDef : BaseDef
	{
		public AnvilCheatEntry Cheat;

		public AnvilCheatEntry GetCheatEntry()
        {
			return new AnvilCheatEntry(Cheat, true);
        }
	}
}
