/*
 * A node in the cheat menu tree: each item has a label, an optional cheat entry, children, and a
 * parent that is either another item or the AnvilCheatsUI root. The UI forwards input for the
 * selected item to Input, which moves the selection among peers through AnvilCheatsUI.SelectItem,
 * steps into children or the parent, or runs the cheat. An entry that takes arguments is first
 * expanded into a flat list and switches the UI into argument-selection mode, and a second Action
 * then invokes it with the selected argument. The drawing methods record their Rects on Repaint so
 * the UI can scroll them into view.
 */
using Base.Core;
using Base.Utils.GameConsole;
using SETUtil;
using SETUtil.Common.Extend;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
    public class AnvilCheatMenuItem : IAnvilCheatMenuItemParent
    {
		#region IAnvilCheatMenuItemParent
		public List<AnvilCheatMenuItem> ChildrenItems { get; set; }
		/// <summary>
		/// The parent's children list, which includes this item; null only when Parent is null.
		/// </summary>
		public List<AnvilCheatMenuItem> PeerItems => Parent?.ChildrenItems;
		#endregion
		public string Label;
		public AnvilCheatEntry CheatEntry = null;
		public IAnvilCheatMenuItemParent Parent;
		public AnvilCheatsUI AnvilCheatsUI;
		/// <summary>
		/// Rebuilt by UnpackArguments each time an entry with arguments is entered, and starts
		/// empty.
		/// </summary>
		private List<AnvilCheatArgument> _unpackedArguments = null;

		#region View
		/// <summary>
		/// Written only on Repaint events, so it holds the rect from the last drawn frame; an item
		/// that was never drawn keeps a zero rect.
		/// </summary>
		public Rect ElementRect { get; private set; }
		public AnvilCheatArgument SelectedArgument { get; private set; } = null;
		#endregion
		public AnvilCheatMenuItem(string label,  IAnvilCheatMenuItemParent parent, AnvilCheatsUI anvilCheatsUI)
		{
			Label = label;
			Parent = parent;
			AnvilCheatsUI = anvilCheatsUI;
			ChildrenItems = new List<AnvilCheatMenuItem>();
			_unpackedArguments = new List<AnvilCheatArgument>();
		}

		/// <summary>
		/// With no entry this descends to the children. Outside argument mode, an entry with
		/// arguments opens argument mode, and one without arguments runs at once with a null
		/// argument. Inside argument mode, the mode is set to the entry's KeepArgumentsOpen before
		/// the command runs with the selected argument.
		/// </summary>
		public void EnterAction()
        {
			if (CheatEntry != null)
            {
				if (!AnvilCheatsUI.IsSelectingArgument)
                {
					if (CheatEntry.GetArguments().Count > 0)
                    {
						UnpackArguments();
						AnvilCheatsUI.OpenArgumentSelection(true);
					}
					else
                    {
						CheatEntry.InvokeCommand(null, AnvilCheatsUI.Console);
					}
                }
                else
                {
					AnvilCheatsUI.OpenArgumentSelection(CheatEntry.KeepArgumentsOpen);
					CheatEntry.InvokeCommand(SelectedArgument, AnvilCheatsUI.Console);
				}
			}
			else
            {
				EnterChildren();
			}
		}

		/// <summary>
		/// Does nothing on a leaf; otherwise it selects the first child. SelectItem ignores the
		/// call while argument mode is open.
		/// </summary>
		public void EnterChildren()
        {
			if (ChildrenItems != null && ChildrenItems.Count > 0)
            {
				AnvilCheatsUI.SelectItem(ChildrenItems.First());
            }
        }

		/// <summary>
		/// Only a parent that is a menu item can be selected, so top-level items, whose parent is
		/// the UI root, stay put.
		/// </summary>
		public void EnterParent()
        {
			if (Parent is AnvilCheatMenuItem menuitemParent)
			{
				AnvilCheatsUI.SelectItem(menuitemParent);
			}
		}

		#region View Drawing
		/// <summary>
		/// Draws one row: a back arrow only for nested items, the main button that selects and then
		/// acts, and a forward arrow only when there are children.
		/// </summary>
		public void DrawItem()
        {
			GUILayout.BeginHorizontal();

			if (Parent is AnvilCheatMenuItem && GUILayout.Button("◄", GUILayout.ExpandWidth(false)))
			{
				EnterParent();
			}

			if (GUILayout.Button("[Action]".ShowIf(CheatEntry != null) + " " + Label, AnvilCheatsUI.ButtonStyle))
			{
				AnvilCheatsUI.SelectItem(this);
				EnterAction();
			}

			if (ChildrenItems.Count > 0 && GUILayout.Button("►", GUILayout.ExpandWidth(false)))
            {
				EnterChildren();
            }

			GUILayout.EndHorizontal();

			if (Event.current.type == EventType.Repaint)
			{
				ElementRect = GUILayoutUtility.GetLastRect();
			}
		}

		/// <summary>
		/// Draws each expanded argument and highlights the selected one in yellow, with the colour
		/// change wrapped in a colour pocket. Every button press also selects its argument.
		/// </summary>
		public void DrawArgumentControls()
		{
			if (_unpackedArguments == null)
			{
				return;
			}

			foreach (var argument in _unpackedArguments)
			{

				EditorUtil.BeginColorPocket();


				if (SelectedArgument == argument)
				{
					GUI.color = Color.yellow;
				}

				if (argument.ArgType == AnvilArgumentType.GenericValue)
				{
					if (GUILayout.Button(argument.Value, AnvilCheatsUI.ButtonStyle))
					{
						SelectedArgument = argument;
					}

				}
				else if (argument.ArgType == AnvilArgumentType.NumericInput)
				{
					// A numeric argument is drawn as one row: an optional label button, minus, the
					// current number, and plus.
					GUILayout.BeginHorizontal();

					if (!string.IsNullOrEmpty(argument.Value) && GUILayout.Button(argument.Value))
					{
						SelectedArgument = argument;
					}
						
					if (GUILayout.Button("-"))
					{
						argument.NumericValueRepresentation--;
						SelectedArgument = argument;
					}

					if (GUILayout.Button($"{argument.NumericValueRepresentation}"))
					{
						SelectedArgument = argument;
					}

					if (GUILayout.Button("+"))
					{
						argument.NumericValueRepresentation++;
						SelectedArgument = argument;
					}

					GUILayout.EndHorizontal();
				}

				// For a numeric row this is the rect of the whole horizontal group, which
				// FocusOnSelectedArgument uses to scroll.
				if (Event.current.type == EventType.Repaint)
				{
					argument.ElementRect = GUILayoutUtility.GetLastRect();
				}
				EditorUtil.EndColorPocket();
			}
		}
		#endregion
		/// <summary>
		/// In argument mode with a selection, Left and Right change the numeric value; otherwise
		/// they move down or up the tree. Up and Down cycle through the arguments or the peers, and
		/// Cancel leaves argument mode or goes to the parent. None matches no branch and is
		/// ignored.
		/// </summary>
		public void Input(AnvilCheatsInput anvilCheatsInput)
        {
			if (anvilCheatsInput == AnvilCheatsInput.Action)
			{
				EnterAction();
			}
			else if (anvilCheatsInput == AnvilCheatsInput.Down || 
				anvilCheatsInput == AnvilCheatsInput.Up)
			{
				if (AnvilCheatsUI.IsSelectingArgument)
				{
					SelectedArgument = SelectVerticalArgument(anvilCheatsInput);
				}
                else
                {
					AnvilCheatsUI.SelectItem(SelectVerticalItem(anvilCheatsInput));
                }
			}
			else if (anvilCheatsInput == AnvilCheatsInput.Right)
			{
				if (AnvilCheatsUI.IsSelectingArgument && SelectedArgument != null)
				{
					ModifyArgumentOptions(SelectedArgument, anvilCheatsInput);
				}
				else
				{
					EnterChildren();
				}
			}
			else if (anvilCheatsInput == AnvilCheatsInput.Left)
			{
				if (AnvilCheatsUI.IsSelectingArgument && SelectedArgument != null)
				{
					ModifyArgumentOptions(SelectedArgument, anvilCheatsInput);
				}
				else
				{
					EnterParent();
				}
			}
			else if (anvilCheatsInput == AnvilCheatsInput.Cancel)
			{
				if (AnvilCheatsUI.IsSelectingArgument)
				{
					AnvilCheatsUI.OpenArgumentSelection(false);
				}
				else if (Parent is AnvilCheatMenuItem item)
				{
					AnvilCheatsUI.SelectItem(item);
				}
			}
				
		}

		/// <summary>
		/// Expands the raw arguments. Example: [Bool, NumericInput] becomes [true, false, numeric].
		/// The selection resets to the first entry, or to null when the list is empty.
		/// </summary>
		private void UnpackArguments()
		{
			_unpackedArguments = new List<AnvilCheatArgument>();
			foreach (var argument in CheatEntry.GetArguments())
			{
				if (argument.ArgType == AnvilArgumentType.Bool)
				{
					AnvilCheatArgument ArgumentTrue = new AnvilCheatArgument() { ArgType = AnvilArgumentType.GenericValue, Value = "true" };
					AnvilCheatArgument ArgumentFalse = new AnvilCheatArgument() { ArgType = AnvilArgumentType.GenericValue, Value = "false" };
					_unpackedArguments.Add(ArgumentTrue);
					_unpackedArguments.Add(ArgumentFalse);
				}

				// A Bool argument adds only its true and false choices, not itself.
				else if (argument.ArgType == AnvilArgumentType.DefTypeCollection)
				{
					// The type is looked up by name in the executing assembly. If the Game or its
					// DefRepository is missing, this argument adds nothing.
					Type defType = Assembly.GetExecutingAssembly().GetType(argument.Value);

					Game game = GameUtl.Game()?.GetComponent<Game>();

					var defs = game?.GetComponent<Base.Defs.DefRepository>()?.GetAllDefs(defType, true);
					if (defs != null)
					{
						foreach (var def in defs)
						{
							AnvilCheatArgument customArgument = new AnvilCheatArgument() { ArgType = AnvilArgumentType.GenericValue, Value = def.name };
							_unpackedArguments.Add(customArgument);
						}
					}
				}
				else
				{
					_unpackedArguments.Add(argument);
				}
			}
			SelectedArgument = _unpackedArguments.FirstOrDefault();
		}
		
		/// <summary>
		/// Wraps around the peers. With 4 peers, Up at index 0 gives (4+0-1)%4 = 3, and Down at 3
		/// gives (4+3+1)%4 = 0. Adding Count keeps the dividend non-negative, because C# % keeps
		/// the sign of the dividend. If this item is not found among the peers, it counts from
		/// index 0.
		/// </summary>
		private AnvilCheatMenuItem SelectVerticalItem(AnvilCheatsInput anvilCheatsInput)
		{
			if (PeerItems == null)
			{
				throw new NullReferenceException($"Parent.ChildrenItems");

			}

			if (PeerItems.Count == 0)
			{
				UnityEngine.Debug.LogError("No Children Items");
				return this;
			}
			
			int selectedIndex = 0;
			for (int i = 0; i < PeerItems.Count; i++)
			{
				if (PeerItems[i] == this)
				{
					selectedIndex = i;
					break;
				}
			}

			int newRelativeIndex = 0;
			if (anvilCheatsInput == AnvilCheatsInput.Up)
			{
				newRelativeIndex--;
			}
			if (anvilCheatsInput == AnvilCheatsInput.Down)
			{
				newRelativeIndex++;
			}

			int newAbsoluteIndex = (this.PeerItems.Count + selectedIndex + newRelativeIndex) % this.PeerItems.Count;

			return PeerItems[newAbsoluteIndex];
		}
		

		/// <summary>
		/// Same wrap-around as SelectVerticalItem. A null or missing SelectedArgument counts as
		/// index 0, so Down then lands on index 1.
		/// </summary>
		private AnvilCheatArgument SelectVerticalArgument(AnvilCheatsInput input)
		{
			if (_unpackedArguments == null)
			{
				throw new NullReferenceException($"Parent.ChildrenItems");

			}

			if (_unpackedArguments.Count == 0)
			{
				UnityEngine.Debug.LogError("No Children Items");
				return SelectedArgument;
			}

			int selectedIndex = 0;
			for (int i = 0; i < _unpackedArguments.Count; i++)
			{
				if (_unpackedArguments[i] == this.SelectedArgument)
				{
					selectedIndex = i;
					break;
				}
			}

			int newRelativeIndex = 0;
			if (input == AnvilCheatsInput.Up)
			{
				newRelativeIndex--;
			}
			if (input == AnvilCheatsInput.Down)
			{
				newRelativeIndex++;
			}

			int newAbsoluteIndex = (_unpackedArguments.Count + selectedIndex + newRelativeIndex) % _unpackedArguments.Count;

			return _unpackedArguments[newAbsoluteIndex];
		}

		
		/// <summary>
		/// Only NumericInput arguments change; all other types ignore Left and Right.
		/// </summary>
		private void ModifyArgumentOptions(AnvilCheatArgument argument, AnvilCheatsInput input)
        {
			if (argument.ArgType == AnvilArgumentType.NumericInput)
            {
				if (input == AnvilCheatsInput.Left)
                {
					argument.NumericValueRepresentation--;
                }
				if (input == AnvilCheatsInput.Right)
				{
					argument.NumericValueRepresentation++;
				}
			}
        }
	}
}
