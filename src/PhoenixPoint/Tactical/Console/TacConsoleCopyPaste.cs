/*
 * Stores tactical-level objects in numbered slots and reads them back through console commands.
 * "copy" stores either the grid position under the cursor or an actor chosen by name, faction, tag
 * and index filters. "paste" prints a slot, and ParsePaste lets other commands turn a "paste N"
 * argument into the stored object. All three share the static Slots list, so a stored value stays
 * until it is overwritten.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Console
{
	public static  class TacConsoleCopyPaste
	{
		/// <summary>
		/// Grows on demand, and gaps left by SetSlot hold null, which GetSlot and Paste treat as
		/// empty.
		/// </summary>
		public static List<object> Slots { get; private  set; } = new List<object>();

		public static TacticalView GetView()
		{
			TacticalLevelController levelController = ((Component)GameUtl.CurrentLevel())?.GetComponent<TacticalLevelController>();
			if (levelController == null)
			{
				return null;
			}
			return levelController.View;
		}

		public static void SetSlot(int slot, object obj)
		{
			// Pads with nulls up to the requested index, so SetSlot(3, x) on an empty list yields
			// [null, null, null, x].
			while (slot >= Slots.Count)
			{
				Slots.Add(null);
			}
			Slots[slot] = obj;
		}

		public static object GetSlot(int slot)
		{
			// Slots past the end read as empty instead of throwing.
			if (slot >= Slots.Count)
			{
				return null;
			}
			return Slots[slot];
		}

		[ConsoleCommand(Command = "copy", Description = " [slot] [-fac] [-class] [-ind] [-name] - copy things for use with other commands. Defaults: 0 slot, actor/pos under cursor.")]
		public static void Copy(IConsole console, params string[] args)
		{
			TacticalView view = GetView();
			if (view == null)
			{
				return;
			}
			int slot = 0;
			TacticalFactionDef faction = null;
			string className = "";
			string name = "";
			int index = 0;
			int i = 0;
			// A leading number is taken as the slot and consumed. Otherwise TryParse leaves slot
			// at 0 and flag parsing starts at args[0].
			if (args.Length >= 1 && int.TryParse(args[0], out slot))
			{
				i++;
			}
			// With at most one argument, the cursor decides. If no named actor is under it, the
			// grid position is stored. If one is, its name becomes the name filter and the actor
			// search below runs.
			if (args.Length <= 1)
			{
				SelectionInfo val = view.SelectAtCursor();
				name = ((val.Actor != null) ? ((Object)val.Actor).name : null);
				if (string.IsNullOrEmpty(name))
				{
					SetSlot(slot, val.ActionGridPos);
					console.WriteLine($"Position {val.ActionGridPos} set to slot {slot}.");
					return;
				}
			}
			while (i < args.Length)
			{
				if (args[i] == "-fac" && i + 1 < args.Length)
				{
					string factionName = args[i + 1];
					TacticalLevelController levelController = ((Component)GameUtl.CurrentLevel())?.GetComponent<TacticalLevelController>();
					faction = levelController.Factions.Select((TacticalFaction f) => f.TacticalFactionDef).FirstOrDefault((TacticalFactionDef f) => f.GetName().Equals(factionName, System.StringComparison.OrdinalIgnoreCase));
					if (faction == null)
					{
						console.WriteLine("Invalid parameter: -fac name. (" + factionName + " is not a valid faction name)");
						return;
					}
					i++;
				}
				if (args[i] == "-class" && i + 1 < args.Length)
				{
					className = args[i + 1];
					i++;
				}
				if (args[i] == "-name" && i + 1 < args.Length)
				{
					name = args[i + 1];
					i++;
				}
				if (args[i] == "-ind" && i + 1 < args.Length)
				{
					if (!int.TryParse(args[i + 1], out index))
					{
						console.WriteLine("Invalid parameter: -ind needs to be a positive number starting from 0.");
						return;
					}
					i++;
				}
				i++;
				int bareIndex;
				if (i < args.Length && int.TryParse(args[i], out bareIndex))
				{
					index = bareIndex;
					i++;
				}
			}
			// The filters are combined, and an empty filter passes every actor. Name and tag
			// checks are case-insensitive substring matches, while faction compares the def
			// itself.
			List<TacticalActor> matchingActors = view.Map.GetActors<TacticalActor>(null)
				.Where((TacticalActor a) => string.IsNullOrEmpty(name) || a.name.IndexOf(name, System.StringComparison.OrdinalIgnoreCase) != -1)
				.Where((TacticalActor a) => faction == null || a.TacticalFaction.TacticalFactionDef == faction)
				.Where((TacticalActor a) => string.IsNullOrEmpty(className) || a.GameTags.Any((GameTagDef t) => t.name.IndexOf(className, System.StringComparison.OrdinalIgnoreCase) != -1))
				.ToList();
			// The index counts from 0 over the filtered actors in the order the map returns them.
			if (index >= matchingActors.Count)
			{
				console.WriteLine($"Actor index is bigger than found {matchingActors.Count} count.");
				return;
			}
			TacticalActor chosenActor = matchingActors[index];
			SetSlot(slot, chosenActor);
			console.WriteLine($"Actor {chosenActor.name} set to slot {slot}.");
		}

		[ConsoleCommand(Command = "paste", Description = " [slot] - print out the value/object copied on that slot.")]
		public static void Paste(IConsole console, params string[] args)
		{
			int slot = 0;
			if (args.Length >= 1)
			{
				// On a parse failure the slot falls back to 0.
				int.TryParse(args[0], out slot);
			}
			object slotValue = GetSlot(slot);
			if (slotValue != null)
			{
				Object unityObject = slotValue as Object;
				// Unity's bool conversion is false for destroyed objects, so those print through
				// ToString instead of name.
				console.WriteLine($"Slot {slot}: {(unityObject ? unityObject.name : slotValue.ToString())}");
			}
			else
			{
				console.WriteLine($"No data set in slot {slot}");
			}
		}

		/// <summary>
		/// The first argument containing "paste" anywhere selects the slot from the argument after
		/// it, and a trailing "paste" means slot 0. The method returns null when nothing matches or
		/// the slot is not numeric.
		/// </summary>
		public static object ParsePaste(IConsole console, string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].IndexOf("paste", System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					if (i + 1 >= args.Length)
					{
						return GetSlot(0);
					}
					int slot = 0;
					if (int.TryParse(args[i + 1], out slot))
					{
						return GetSlot(slot);
					}
					console.WriteLine("Invalid parameter: " + args[i] + " " + args[i + 1] + ". Needs a valid positive integer.");
					break;
				}
			}
			return null;
		}
	}
}
