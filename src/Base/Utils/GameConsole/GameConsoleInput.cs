/*
 * Routes keyboard input to the console window on the same GameObject and runs commands bound to
 * keys. Each frame, Update first mirrors console visibility into the game's InputController. It
 * then handles the toggle keys and, while the console is shown, the submit, history, completion
 * and close keys. Last, it fires bound commands when the console is hidden and no UI InputField
 * has focus. The bind, unbind, unbind_all and list_binds console commands are static and act on
 * the shared Instance, parsing key texts such as "ctrl shift + f" into a key name and modifier
 * flags. EnableInput suspends all of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base.Core;
using Base.Input;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Base.Utils.GameConsole {
    public class GameConsoleInput : MonoBehaviour {
        /// <summary>
        /// Flags let several modifiers combine; a binding matches only the exact set of modifiers
        /// held.
        /// </summary>
        [Flags]
        private enum InputModifiers {
            None = 0,
            Ctrl = 1,
            Alt = 2,
            Shift = 4
        }

        /// <summary>
        /// A key plus a modifier set mapped to a console command line. Equality and hashing ignore
        /// Command, so two bindings of the same key with different commands compare equal.
        /// </summary>
        private class InputBoundCommand : IEquatable<InputBoundCommand> {
            public readonly string Input;
            public readonly InputModifiers Modifiers;
            public readonly string Command;

            public InputBoundCommand(string input, InputModifiers modifiers, string command) {
                Input = input;
                Modifiers = modifiers;
                Command = command;
            }

            public bool IsActive() {
                // Input is a Unity key name. GetKeyDown with an unknown name throws, so bind
                // checks the name first.
                if (!UnityEngine.Input.GetKeyDown(Input))
                    return false;

                // Modifiers must match exactly: a "ctrl + f" binding does not fire for ctrl shift
                // f, and a plain "f" binding does not fire while ctrl is held.
                var currentModifiers = InputModifiers.None;
                if (UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl))
                    currentModifiers |= InputModifiers.Ctrl;
                if (UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt))
                    currentModifiers |= InputModifiers.Alt;
                if (UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift))
                    currentModifiers |= InputModifiers.Shift;

                return Modifiers == currentModifiers;
            }

            public bool Equals(InputBoundCommand other) {
                if (other == null)
                    return false;
                if (ReferenceEquals(this, other))
                    return true;
                return string.Equals(Input, other.Input) && Modifiers == other.Modifiers;
            }

            public override bool Equals(object obj) {
                if (obj == null)
                    return false;
                if (ReferenceEquals(this, obj))
                    return true;
                if (obj.GetType() != GetType())
                    return false;
                return Equals((InputBoundCommand) obj);
            }

            public override int GetHashCode() {
                unchecked {
                    // unchecked lets the multiply wrap on overflow instead of throwing in a
                    // checked build.
                    return ((Input != null ? Input.GetHashCode() : 0) * 397) ^ (int) Modifiers;
                }
            }

            /// <summary>
            /// Produces text such as "ctrl shift + f - say hi", which list_binds also uses as its
            /// sort key.
            /// </summary>
            public override string ToString() {
                var sb = new StringBuilder();
                if (Modifiers != InputModifiers.None) {
                    if ((Modifiers & InputModifiers.Ctrl) != 0)
                        sb.Append("ctrl ");
                    if ((Modifiers & InputModifiers.Alt) != 0)
                        sb.Append("alt ");
                    if ((Modifiers & InputModifiers.Shift) != 0)
                        sb.Append("shift ");
                    sb.Append("+ ");
                }

                sb.Append(Input).Append(" - ").Append(Command);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Falls back to a scene search when no instance has registered itself through Awake yet.
        /// </summary>
        public static GameConsoleInput Instance
        {
            get { return _instance != null ? _instance : _instance = FindObjectOfType<GameConsoleInput>(); }
            set { _instance = value; }
        }

        /// <summary>
        /// Bindings kept in insertion order. Add does not check for an equal key, so one key can
        /// trigger several commands, and they run in this order.
        /// </summary>
        private readonly List<InputBoundCommand> _inputBoundCommands = new List<InputBoundCommand>();

        private static GameConsoleInput _instance;
        private GameConsoleWindow _console;
        private InputController _input;

        /// <summary>
        /// Last visibility passed to the InputController, so each show increments and each hide
        /// decrements its disable counter exactly once.
        /// </summary>
        private bool _prevVisible;
        private bool _inputDisabled;

        public void Awake() {
            Instance = this;
            _console = GetComponent<GameConsoleWindow>();
            // May be null when there is no game object, in which case gameplay handlers are not
            // suppressed while the console is open.
            _input = GameUtl.Game()?.GetComponent<InputController>();
        }

        public void Update() {
            if (_inputDisabled)
                return;

            // Runs before the key handling, so a toggle made this frame reaches the
            // InputController on the next frame. While input is disabled this step is skipped, and
            // the stale _prevVisible catches up on re-enable, which keeps increments and
            // decrements balanced.
            if (_input != null && _prevVisible != _console.Visible) {
                if (_console.Visible)
                    _input.IncDisableHandlersCalling();
                else
                    _input.DecDisableHandlersCalling();
                _prevVisible = _console.Visible;
            }

            // Backquote toggles the console in both states, while slash only opens it, so slash
            // can still be typed while the console is open.
            if (UnityEngine.Input.GetKeyDown(KeyCode.BackQuote) || (!_console.Visible && UnityEngine.Input.GetKeyDown(KeyCode.Slash)))
                _console.ToggleVisibility();

            if (_console.Visible) {
                if (UnityEngine.Input.GetKeyDown(KeyCode.Return) || UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter))
                    _console.OnSubmit();
                if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                    _console.ToggleVisibility();
                if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow))
                    _console.OnPrevCommand();
                if (UnityEngine.Input.GetKeyDown(KeyCode.DownArrow))
                    _console.OnNextCommand();
                if (UnityEngine.Input.GetKeyDown(KeyCode.Tab))
                    _console.OnComplete();
            }

            var current = EventSystem.current;
            bool inputFieldFocused = current.currentSelectedGameObject != null &&
                                     current.currentSelectedGameObject.GetComponent<InputField>() != null;

            // Bound keys are ignored while the console is open or any InputField has focus, so
            // typing text does not trigger them.
            if (!_console.Visible && !inputFieldFocused) {
                foreach (var command in _inputBoundCommands) {
                    if (command.IsActive()) {
                        _console.ExecuteCommandLine(command.Command, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Splits on the first plus only: "Ctrl Shift + F" gives the modifiers ctrl and shift and
        /// the key "F", while text without a plus is taken whole as the key with no modifiers.
        /// Modifier words are split on single spaces, so a doubled space yields an empty word that
        /// throws as an invalid modifier.
        /// </summary>
        private static void ParseInputEvent(string inputEvent, out string input, out InputModifiers modifiers) {
            input = inputEvent;
            modifiers = InputModifiers.None;

            if (input.Contains("+")) {
                var sp = input.Split(new[] {'+'}, 2);
                var modifiersList = sp[0].Trim().ToLowerInvariant().Split(' ');
                foreach (var modifier in modifiersList) {
                    if (modifier == "ctrl")
                        modifiers |= InputModifiers.Ctrl;
                    else if (modifier == "alt")
                        modifiers |= InputModifiers.Alt;
                    else if (modifier == "shift")
                        modifiers |= InputModifiers.Shift;
                    else
                        throw new InvalidOperationException("Invalid input modifier: " + modifier);
                }

                input = sp[1].Trim();
            }
        }

        [ConsoleCommand(Command = "bind", Description = "Binds a console command to an input event")]
        public static void BindCommand(IConsole console, string inputEvent, string command) {
            string input;
            InputModifiers modifiers;
            try {
                ParseInputEvent(inputEvent, out input, out modifiers);
                // The result is discarded; the call serves only to throw for an unknown key name
                // before the binding is stored.
                UnityEngine.Input.GetKeyDown(input);
            } catch (Exception ex) {
                console.WriteLine("Invalid input event: " + ex.Message);
                return;
            }

            try {
                // The command line is checked now, so errors are reported when binding rather than
                // each time the key fires.
                Instance._console.ValidateCommandLine(command);
            } catch (Exception ex) {
                console.WriteLine("Invalid command: " + ex.Message);
                return;
            }

            Instance._inputBoundCommands.Add(new InputBoundCommand(input, modifiers, command));
        }

        [ConsoleCommand(Command = "unbind", Description = "Unbinds a console command from an input event")]
        public static void UnbindCommand(IConsole console, string inputEvent) {
            string input;
            InputModifiers modifiers;
            // Unlike bind, a bad modifier here is not caught and throws out of the command.
            ParseInputEvent(inputEvent, out input, out modifiers);

            // Removes every binding with this key and modifier set, whatever its command.
            int numUnbound = Global.RemoveWhere(Instance._inputBoundCommands, c => c.Input == input && c.Modifiers == modifiers);
            if (numUnbound == 0) {
                console.WriteLine("Input event " + inputEvent + " is not bound");
            }
        }

        [ConsoleCommand(Command = "unbind_all", Description = "Unbinds all commands bound to input events")]
        public static void UnbindAllCommand(IConsole console) {
            Instance._inputBoundCommands.Clear();
        }

        [ConsoleCommand(Command = "list_binds", Description = "Lists all commands bound to input events")]
        public static void ListBindsCommand(IConsole console) {
            foreach (var binding in Instance._inputBoundCommands.Select(b => b.ToString()).OrderBy(b => b)) {
                console.WriteLine(binding);
            }
        }

        /// <summary>
        /// Disabling stops Update entirely and hides the console if it is shown; enabling only lets
        /// Update run again.
        /// </summary>
        public void EnableInput(bool enable) {
            _inputDisabled = !enable;
            if (!enable) {
                if (_console.Visible)
                    _console.ToggleVisibility();
            }
        }
    }
}
