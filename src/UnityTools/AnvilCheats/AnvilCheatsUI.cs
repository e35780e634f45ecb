/*
 * MonoBehaviour that is the root of the cheat menu tree. Joystick button 9 toggles it when no
 * tactical tutorial is running, and so does the toggle_anvil_cheats console command. Each
 * activation rebuilds the tree from AnvilCheatDef assets, parameterless console commands and every
 * IAdvancedCheatEntry type, splitting each MenuItem path on '/' into nested items. While active it
 * installs an input override, turns pressed menu events into AnvilCheatsInput values and forwards
 * them to the selected item, and Update repeats held directions at a rising rate. OnGUI draws a
 * crosshair, a breadcrumb, the selected item's siblings, the argument panel and a log of the game
 * console's lines.
 */
using Base.Core;
using Base.Input;
using Base.UI;
using Base.UI.FreeCursor;
using Base.Utils.GameConsole;
using SETUtil;
using SETUtil.Common.Extend;
using PhoenixPoint.Tactical.Tutorial;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace UnityTools.AnvilCheats
{
	public class AnvilCheatsUI : MonoBehaviour, IAnvilCheatMenuItemParent
    {
        #region Cheat Entries
        private const string DEF_RESOURCE_PATH = "Runtime/AnvilCheats";

		#endregion

		#region View
		/// <summary>
		/// Static and replaced on every Init; menu items read it for their buttons.
		/// </summary>
		public static GUIStyle ButtonStyle = new GUIStyle();
		private GUIStyle _consoleStyle = null;
		private Vector2 _mainScrollView = Vector2.zero;
		private Vector2 _argScrollView = Vector2.zero;
		private Vector2 _chatScrollView = Vector2.zero;

		public bool Active;

        #endregion

        /// <summary>
        /// Holding a direction first repeats after 0.5 s. The interval then shrinks by 0.25 per
        /// unscaled second held, so after 2 s it reaches 0 and the input repeats every frame.
        /// </summary>
        private const float SCROLL_SPEED_INCREASE_DELTA = 0.25f;
        private const float FIRST_INPUT_INTERVAL = 0.5f;

        private float _nextAutoScrollUpdate = FIRST_INPUT_INTERVAL;
        private float _lastAutoScrollUpdate;
        private string _consoleText = string.Empty;
        
        public InputSetDef InputDef;
        public FreeCursorSettingsDef FreeCursorSettings;
        public IConsole Console;

		/// <summary>Holds only the first level of the tree structure</summary>
		private List<AnvilCheatMenuItem> _menuItems;
		/// <summary>
		/// The item whose siblings are listed and that receives input; null when there are no
		/// entries.
		/// </summary>
		private AnvilCheatMenuItem _selectedItem;
		private InputController _input;
		private bool _isSelectingArgument;
		private AnvilCheatsInput _heldInput;

        public List<AnvilCheatMenuItem> ChildrenItems => _menuItems;
		/// <summary>
		/// The root has no parent, so it has no peers.
		/// </summary>
		public List<AnvilCheatMenuItem> PeerItems => null;

		/// <summary>
		/// Rect of the menu scroll view, taken on Repaint and used by SelectItem to scroll.
		/// </summary>
		public Rect MainRect { get; private set; }
		public Rect ArgumentsRect { get; private set; }

		/// <summary>
		/// WriteLine is removed before it is added, so running Init again on each activation never
		/// registers it twice.
		/// </summary>
		private void Init()
        {
			GameConsoleWindow.WriteLineCallback -= WriteLine;
			GameConsoleWindow.WriteLineCallback += WriteLine;
			Console = FindObjectOfType<GameConsoleWindow>();

			_menuItems = new List<AnvilCheatMenuItem>();

			List<AnvilCheatEntry> cheatEntries = new List<AnvilCheatEntry>();

			var defs = Resources.LoadAll<AnvilCheatDef>(DEF_RESOURCE_PATH);
			foreach (AnvilCheatDef def in defs)
			{
				cheatEntries.Add(def.GetCheatEntry());
			}
            cheatEntries.AddRange(CollectConsoleCommands());
			cheatEntries.AddRange(CollectAdvancedCheats());

			foreach (AnvilCheatEntry cheatEntry in cheatEntries)
            {
				// A path with no '/' gives a single top-level item.
				string[] layers = cheatEntry.MenuItem.Split('/');
				int layer = 0;

				List<AnvilCheatMenuItem> registeredLayer = _menuItems;
				IAnvilCheatMenuItemParent parent = this;
				while (layer < layers.Length)
				{
					string itemLabel = layers[layer];

					// Each segment is matched by exact label in the current layer and created if
					// absent. Example: "Console Commands/foo" makes "Console Commands" under the
					// root and "foo" under it. Only "foo" gets the entry.
					var foundMenuItem = registeredLayer
						.FirstOrDefault(a => a.Label.Equals(itemLabel));

					if (foundMenuItem == null)
					{
						foundMenuItem = new AnvilCheatMenuItem(itemLabel, parent, this);
						registeredLayer.Add(foundMenuItem);
					}

					layer++;

					if (layer == layers.Length)
					{
						// Sources are added as defs, then console commands, then advanced cheats,
						// so a later duplicate path replaces an earlier one. A path that is a
						// prefix of another gives an item with both an entry and children, and
						// EnterAction then runs the cheat instead of descending.
						if (foundMenuItem.CheatEntry != null)
                        {
							Debug.LogWarning($"[IMPORTANT] You are overwriting an existing cheat entry at {cheatEntry.MenuItem}");
						}
						foundMenuItem.CheatEntry = cheatEntry;
					}


					parent = foundMenuItem;
					registeredLayer = foundMenuItem.ChildrenItems;
				}
			}

            _selectedItem = _menuItems.FirstOrDefault();

			ButtonStyle = new GUIStyle("button")
			{
				wordWrap = true
			};

			_consoleStyle = new GUIStyle("Label");
			_consoleStyle.richText = true;

		}

		/// <summary>
		/// Ignored in argument mode. A bottom edge below the visible limit (height + scroll - 30)
		/// scrolls down. Example: height 400, scroll 0, element y 380, height 20 gives a limit of
		/// 370 and bottomY = -30, doubled to -60, so scroll becomes 60. An element above the view
		/// scrolls up to its top: scroll 100, y 40 gives topY -60 and scroll 40.
		/// </summary>
		public void SelectItem(AnvilCheatMenuItem menuItem)
        {
			if (_isSelectingArgument) return;

			_selectedItem = menuItem;

			Rect elementRect = _selectedItem.ElementRect;
			float bottomY = MainRect.height + _mainScrollView.y - 30 - (elementRect.y + elementRect.height);
			bottomY += Mathf.Min(bottomY, 0);//To not scroll past the end of the scroll rect
			float topY = elementRect.y - _mainScrollView.y;
			bottomY += Mathf.Min(topY, 0);//To not scroll past the end of the scroll rect
			if (elementRect.y + elementRect.height > MainRect.height + _mainScrollView.y - 30)
			{
				_mainScrollView.y -= bottomY;
				return;
			}
			if (elementRect.y < _mainScrollView.y)
            {
				_mainScrollView.y += topY;
				return;
            }
		}

		public void OpenArgumentSelection(bool state)
        {
			_isSelectingArgument = state;
        }
		public bool IsSelectingArgument => _isSelectingArgument;

		/// <summary>
		/// Only commands without parameters are listed, under "Console Commands/&lt;command&gt;",
		/// each with an empty argument list so that entering one runs it at once.
		/// </summary>
		private List<AnvilCheatEntry> CollectConsoleCommands()
        {
			List<AnvilCheatEntry> anvilCheatEntries = new List<AnvilCheatEntry>();
			foreach (ConsoleCommandAttribute consoleCommand in ConsoleCommandAttribute.GetCommands())
			{
				if (!consoleCommand.HasParameters)
				{
					AnvilCheatEntry anvilCheatEntry = new AnvilCheatEntry
					{
						MenuItem = $"Console Commands/{consoleCommand.Command}",
						ConsoleCommand = consoleCommand.Command,
						GetArguments = () =>
						{
							return new List<AnvilCheatArgument>() { };
						}
					};

					anvilCheatEntries.Add(anvilCheatEntry);
				}
			}

			return anvilCheatEntries;
		}

		/// <summary>
		/// Takes every type in the executing assembly whose interfaces include IAdvancedCheatEntry.
		/// Each one must be creatable with no arguments, or CreateInstance throws and Init stops.
		/// </summary>
		private List<AnvilCheatEntry> CollectAdvancedCheats()
        {
			List < AnvilCheatEntry> anvilCheatEntries = new List<AnvilCheatEntry>();

			var advancedCheatTypes = Assembly.GetExecutingAssembly().GetTypes()
				.Where(mytype => mytype.GetInterfaces().Contains(typeof(IAdvancedCheatEntry)));
			List<IAdvancedCheatEntry> advancedCheatEntries = new List<IAdvancedCheatEntry>();

			foreach (var advancedCheatType in advancedCheatTypes)
			{
				advancedCheatEntries.Add((IAdvancedCheatEntry)Activator.CreateInstance(advancedCheatType));
			}

			foreach (IAdvancedCheatEntry advancedCheatEntry in advancedCheatEntries)
			{
				anvilCheatEntries.Add(advancedCheatEntry.ToAnvilCheatEntry());
			}

			return anvilCheatEntries;
		}

		/// <summary>
		/// TraceDepth returns the ancestors nearest-first, so the reverse loop draws the breadcrumb
		/// from the top level down. The list shown is the selected item's siblings, which for a
		/// top-level item is _menuItems.
		/// </summary>
		private void OnGUI()
        {
			
			if (!Active)
            {
				return;
            }

			GUI.Box(new Rect(Screen.width/2 - 50, Screen.height/2 - 2, 100, 4), "");
			GUI.Box(new Rect(Screen.width / 2 - 2, Screen.height / 2 - 50, 4, 100), "");

			GUILayout.BeginArea(new Rect(5,60, 300, Screen.height - 120), "Anvil Cheats [◄ ► ▲ ▼]", "Window");

            List<AnvilCheatMenuItem> menuItemDepth = TraceDepth();
			GUILayout.BeginHorizontal();
            for (int i = menuItemDepth.Count - 1; i >= 0;  i--)
            {
				var menuItem = menuItemDepth[i];
				if (GUILayout.Button(menuItem.Label))
				{
					SelectItem(menuItem);
				}
			}
            GUILayout.EndHorizontal();
            if (menuItemDepth.Count > 0)
            {
                GUILayout.Space(5);
            }

            _mainScrollView = GUILayout.BeginScrollView(_mainScrollView);
			if (_selectedItem != null)
			{
				foreach (AnvilCheatMenuItem item in _selectedItem.Parent.ChildrenItems)
				{
					EditorUtil.BeginColorPocket();
					if (item.Equals(_selectedItem))
					{
						GUI.color = Color.yellow;
					}

					item.DrawItem();
					EditorUtil.EndColorPocket();
				}
			}
			GUILayout.EndScrollView();

			// Taken after EndScrollView, so this is the scroll view's rect.
			if (Event.current.type == EventType.Repaint)
			{
				MainRect = GUILayoutUtility.GetLastRect();
			}

			GUILayout.EndArea();


			if (_isSelectingArgument)
            {
				GUILayout.BeginArea(new Rect(310, 60, 300, Screen.height / 2f), "Arguments [◄ ► ▲ ▼]", "Window");
				_argScrollView = GUILayout.BeginScrollView(_argScrollView);
				
				_selectedItem?.DrawArgumentControls();

				GUILayout.EndScrollView();

				if (Event.current.type == EventType.Repaint)
				{
					ArgumentsRect = GUILayoutUtility.GetLastRect();
				}

				GUILayout.EndArea();
			}

			GUILayout.BeginArea(new Rect(Screen.width/2, Screen.height - 350, Screen.width/2, 250));
			_chatScrollView = GUILayout.BeginScrollView(_chatScrollView);
			
			GUILayout.Label(_consoleText, _consoleStyle);
			
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}

		/// <summary>
		/// The same scroll arithmetic as SelectItem, applied to the argument panel after each input
		/// is sent.
		/// </summary>
		private void FocusOnSelectedArgument()
        {
			if (_selectedItem != null && _selectedItem.SelectedArgument != null)
			{
				var elementRect = _selectedItem.SelectedArgument.ElementRect;
				float bottomY = ArgumentsRect.height + _argScrollView.y - 30 - (elementRect.y + elementRect.height);
				bottomY += Mathf.Min(bottomY, 0);//To not scroll past the end of the scroll rect
				float topY = elementRect.y - _argScrollView.y;
				bottomY += Mathf.Min(topY, 0);//To not scroll past the end of the scroll rect
				if (elementRect.y + elementRect.height > ArgumentsRect.height + _argScrollView.y - 30)
				{
					_argScrollView.y -= bottomY;
					return;
				}
				if (elementRect.y < _argScrollView.y)
				{
					_argScrollView.y += topY;
					return;
				}
			}
		}

		void Update()
        {
			if (Input.GetKeyDown(KeyCode.JoystickButton9) && TacticalTutorial.Instance == null)
			{
				ToggleState(!Active);
			}

			if (!Active)
			{
				return;
			}

			// Action and Cancel fire once per press; only directions repeat while held.
			if (_heldInput != AnvilCheatsInput.None)
            {
				if (_heldInput == AnvilCheatsInput.Action || _heldInput == AnvilCheatsInput.Cancel)
                {
					return;//Skip continuous inputs for confirmation
                }

				if (Time.timeSinceLevelLoad - _lastAutoScrollUpdate > _nextAutoScrollUpdate)
                {
					SendAnvilInput();
				}
				// The repeat time is measured with timeSinceLevelLoad, while the interval shrinks
				// with unscaled delta time.
				_nextAutoScrollUpdate -= Time.unscaledDeltaTime * SCROLL_SPEED_INCREASE_DELTA;
            }
		}

		/// <summary>
		/// Records the send time, so the next repeat is counted from this input.
		/// </summary>
		private void SendAnvilInput()
        {
			if (_selectedItem != null)
			{
				_lastAutoScrollUpdate = Time.timeSinceLevelLoad;
				_selectedItem.Input(_heldInput);
				FocusOnSelectedArgument();
			}
		}

		private void ResetHeldInput()
        {
			_lastAutoScrollUpdate = Time.timeSinceLevelLoad;
			_nextAutoScrollUpdate = FIRST_INPUT_INTERVAL;
			_heldInput = AnvilCheatsInput.None;
		}
		
		/// <summary>
		/// With console access disabled the menu is always forced off. Without an InputController,
		/// Active is still set but no override is installed or removed. Removing with a new
		/// delegate works because delegates compare equal by target and method.
		/// </summary>
		public void ToggleState(bool state)
		{
			if (GameConsoleWindow.DisableConsoleAccess)
			{
				state = false;
			}
			Active = state;
			_input = GameUtl.Game()?.GetComponent<InputController>();

			if (_input == null)
			{
				return;
			}
			
			ResetHeldInput();

			if (Active)
			{
                Init();
				GameUtl.GetFreeCursorController().ControllerSettingsOverride = FreeCursorSettings;
				_input.OverrideEventHandlers.AddUnique(new InputController.HandlerMethod(OnInputEventInternal));
				_input.RequestOverrideInputSet(new InputSetDef[] { InputDef });
			}
			else
			{
				GameUtl.GetFreeCursorController().ControllerSettingsOverride = null;
				_input.OverrideEventHandlers.Remove(new InputController.HandlerMethod(OnInputEventInternal));
				_input.ClearOverrideInputSet();
			}
		}
		
		/// <summary>
		/// With nothing selected, the first top-level item is selected and the event is not
		/// claimed. An unrecognised pressed name yields None, which resets the held input, and the
		/// item ignores None. The method returns true only while a recognised input is held.
		/// </summary>
		private bool OnInputEventInternal(InputEvent ev)
		{
            if (_selectedItem == null)
            {
				_selectedItem = ChildrenItems.FirstOrDefault();
				return false;
			}


			AnvilCheatsInput input = AnvilCheatsInput.None;

			if (ev.Type == InputEventType.Pressed)
			{
				if (ev.Name == "Cancel")
				{
					input = AnvilCheatsInput.Cancel;
				}

				if (ev.Name == "Menu Up")
				{
					input = AnvilCheatsInput.Up;
				}
				if (ev.Name == "Menu Down")
				{
					input = AnvilCheatsInput.Down;
				}
				if (ev.Name == "Menu Left")
				{
					input = AnvilCheatsInput.Left;
				}
				if (ev.Name == "Menu Right")
				{
					input = AnvilCheatsInput.Right;
				}

				if (ev.Name == "Menu Select")
				{
					input = AnvilCheatsInput.Action;
				}
				
				ResetHeldInput();
				_heldInput = input;
				SendAnvilInput();
			}

			if (ev.Type == InputEventType.Released)
			{
				ResetHeldInput();
			}
			
			return _heldInput != AnvilCheatsInput.None;
		}
		
		/// <summary>
		/// Walks up from the selected item until a parent is not a menu item. The selected item
		/// itself is excluded: with "A/B/C" selected the result is [B, A].
		/// </summary>
		private List<AnvilCheatMenuItem> TraceDepth()
        {
			List<AnvilCheatMenuItem> menuDepth = new List<AnvilCheatMenuItem>();
            if (_selectedItem == null)
            {
				return menuDepth;
            }


			AnvilCheatMenuItem tmpItem = _selectedItem;

            while (tmpItem != null)
            {
				tmpItem = tmpItem.Parent as AnvilCheatMenuItem;
                if (tmpItem != null)
                {
					menuDepth.Add(tmpItem);
                }
            }

			return menuDepth;
		}

		/// <summary>
		/// The log grows with every line. Setting the scroll to float.MaxValue pushes the view to
		/// its end.
		/// </summary>
		private void WriteLine(string line)
		{
			_consoleText = new StringBuilder(_consoleText).Append(line).Append('\n').ToString();
			_chatScrollView.y = float.MaxValue;
		}

		[ConsoleCommand(Command = "toggle_anvil_cheats")]
		public static void ToggleFromConsole(IConsole console)
		{
			AnvilCheatsUI anvilCheatsUI = Find();
			if (anvilCheatsUI == null)
			{
				console.WriteLine("Failed to find an instance of AnvilCheatsUI component");
				return;
			}

			anvilCheatsUI.ToggleState(!anvilCheatsUI.Active);
		}

		/// <summary>
		/// Returns null when there is no Game or it has no AnvilCheatsUI component.
		/// </summary>
		public static AnvilCheatsUI Find()
		{
			return GameUtl.Game()?.GetComponent<AnvilCheatsUI>();
		}
	}
}
