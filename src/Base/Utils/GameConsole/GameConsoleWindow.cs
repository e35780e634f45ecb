using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.Utils.GameConsole
{
    /// <summary>
    /// The in-game console: it keeps the line being typed and the history of
    /// executed lines, and runs console commands and variable queries. One is created with the
    /// game and kept across levels; GameConsoleInput on the same object feeds it keys.
    /// </summary>
    public class GameConsoleWindow : MonoBehaviour, IConsole
    {
        /// <summary>
        /// Receives every line written to any console window.
        /// </summary>
        public static Action<string> WriteLineCallback;

        /// <summary>
        /// While set, the console cannot be opened.
        /// </summary>
        public static bool DisableConsoleAccess;

        private readonly List<string> _history = new List<string>();
        private int _historyIndex;
        private string _currentLine = string.Empty;

        public bool Visible { get; private set; }

        public string InputText = string.Empty;

        public ConsoleStyleTempleteDef Style { get; private set; }

        public object Context => GameUtl.Game();

        public static GameConsoleWindow Create()
        {
            var go = new GameObject("GameConsole");
            DontDestroyOnLoad(go);
            var window = go.AddComponent<GameConsoleWindow>();
            go.AddComponent<GameConsoleInput>();
            return window;
        }

        /// <summary>
        /// Uses the console style def of that name; an unknown name keeps the current style.
        /// </summary>
        public static void ChangeConsoleVisualStyle(GameConsoleWindow window, string styleName)
        {
            DefRepository repo = GameUtl.GameComponent<DefRepository>();
            ConsoleStyleTempleteDef style = repo?.GetAllDefs<ConsoleStyleTempleteDef>().FirstOrDefault(s => s.Name == styleName);
            if (style != null)
            {
                window.Style = style;
            }
        }

        public void ToggleVisibility()
        {
            Visible = !Visible && !DisableConsoleAccess;
        }

        public void OnSubmit()
        {
            string line = InputText;
            InputText = string.Empty;
            ExecuteCommandLine(line, true, true);
        }

        public void OnPrevCommand()
        {
            if (_history.Count == 0)
                return;
            _historyIndex = Math.Max(0, _historyIndex - 1);
            InputText = _history[_historyIndex];
        }

        public void OnNextCommand()
        {
            if (_historyIndex >= _history.Count - 1)
            {
                _historyIndex = _history.Count;
                InputText = string.Empty;
                return;
            }
            _historyIndex++;
            InputText = _history[_historyIndex];
        }

        /// <summary>
        /// Completes the typed name when one command or variable starts with it, or lists the
        /// names that do.
        /// </summary>
        public void OnComplete()
        {
            string prefix = InputText.Trim();
            List<string> names = ConsoleCommandAttribute.GetCommands().Select(c => c.Command)
                .Concat(ConsoleVariableAttribute.GetVariables().Select(v => v.Alias))
                .Where(n => n != null && n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => n)
                .ToList();
            if (names.Count == 1)
            {
                InputText = names[0] + " ";
            }
            else if (names.Count > 1)
            {
                WriteLine(string.Join("  ", names));
            }
        }

        /// <summary>
        /// Throws when the line does not parse.
        /// </summary>
        public void ValidateCommandLine(string line)
        {
            new CommandLineParser().ReadCommandLine(line);
        }

        public bool ExecuteCommandLine(string line)
        {
            return ExecuteCommandLine(line, true, true);
        }

        /// <summary>
        /// Runs every command of the line; errors are written to the console and make the result
        /// false.
        /// </summary>
        public bool ExecuteCommandLine(string line, bool echo, bool addToHistory)
        {
            if (echo)
            {
                WriteLine("> " + line);
            }
            if (addToHistory && !string.IsNullOrWhiteSpace(line))
            {
                _history.Add(line);
                _historyIndex = _history.Count;
            }
            try
            {
                foreach (ICommand command in new CommandLineParser().ReadCommandLine(line))
                {
                    command.Execute(this);
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLine(e.InnerException?.Message ?? e.Message);
                return false;
            }
        }

        public void Write(string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            _currentLine += text;
        }

        public void WriteLine(string format, params object[] args)
        {
            Write(format, args);
            string line = _currentLine;
            _currentLine = string.Empty;
            WriteLineCallback?.Invoke(line);
        }
    }
}
