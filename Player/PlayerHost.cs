using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Base.Utils.GameConsole;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The engine player's part: it points Application at the repository's Data/ and PersistentData/, loads
    /// the start scene, runs frames, and is the user's keyboard, mouse and screen, one line at a time. The
    /// program feeds it stdin; a test can feed it lines the same way and read what it writes.
    /// </summary>
    public class PlayerHost
    {
        /// <summary>Game time of one frame: `wait 30` lets a second pass.</summary>
        public const float FrameTime = 1f / 30f;

        public int FramesAfterStart = 30;
        public int FramesAfterLine = 2;

        // The console's output goes to the host started last.
        private static Action<string> _consoleOutput;

        private readonly TextWriter _output;
        private readonly List<GameObject> _hovered = new List<GameObject>();

        private sealed class OutputLogHandler : ILogHandler
        {
            private readonly TextWriter _output;

            public OutputLogHandler(TextWriter output)
            {
                _output = output;
            }

            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                _output.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
            }

            public void LogException(Exception exception, Object context)
            {
                _output.WriteLine(exception);
            }
        }

        public PlayerHost(TextWriter output)
        {
            _output = TextWriter.Synchronized(output);
        }

        /// <summary>The repository that holds this program: the first folder above it with Data/ and Player/.</summary>
        public static string FindRootPath()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Data")) && Directory.Exists(Path.Combine(dir.FullName, "Player")))
                {
                    return dir.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }

        /// <summary>The first argument that is no setting (settings start with '-') names the start scene.</summary>
        public static string SceneFromArgs(string[] args) => args.FirstOrDefault(a => !a.StartsWith("-")) ?? "Boot";

        /// <summary>
        /// The engine starts empty, as a new process does (a test may launch again in its process). Data/ under the root
        /// is Application.dataPath and PersistentData/ its persistentDataPath (a test's root may be a fresh folder that
        /// links Data/). The game's log and its console go to the output; the scene is loaded
        /// and the first frames run.
        /// </summary>
        public void Start(string rootPath, string sceneName)
        {
            EngineLoop.NewLaunch();
            Application.rootPath = rootPath;
            Debug.unityLogger.logHandler = new OutputLogHandler(_output);
            GameConsoleWindow.WriteLineCallback -= _consoleOutput;
            _consoleOutput = _output.WriteLine;
            GameConsoleWindow.WriteLineCallback += _consoleOutput;
            SceneManager.LoadScene(sceneName);
            RunFrames(FramesAfterStart);
        }

        public void RunFrames(int count)
        {
            for (int i = 0; i < count && !Application.isQuitRequested; i++)
            {
                EngineLoop.RunFrame(FrameTime);
            }
        }

        /// <summary>
        /// `click NAME|X Y Z`, `point NAME|X Y Z`, `key NAME`, `wait N`, `screen`; any other line is typed into
        /// the game's console. After an input the game has a few frames to react.
        /// </summary>
        public void HandleLine(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length == 2 || (words.Length == 1 && words[0] == "screen") ? words[0] : null;
            switch (command)
            {
                case "screen":
                    ScreenReport.Write(_output);
                    return;
                case "wait" when int.TryParse(words[1], out int frames):
                    RunFrames(frames);
                    return;
                case "click":
                case "point":
                    Pointer(words[1].Trim(), command == "click");
                    break;
                case "key":
                    Input.PressKey(words[1].Trim());
                    break;
                default:
                    if (words.Length > 0 && !GUI.Type(line))
                    {
                        TypeIntoConsole(line);
                    }
                    break;
            }
            RunFrames(FramesAfterLine);
        }

        public void Quit()
        {
            Application.Quit();
        }

        private void TypeIntoConsole(string line)
        {
            GameConsoleWindow console = Object.FindObjectOfType<GameConsoleWindow>();
            if (console == null || GameConsoleWindow.DisableConsoleAccess)
            {
                _output.WriteLine("There is no game console to type into.");
                return;
            }
            console.InputText = line;
            console.OnSubmit();
        }

        // A UI object takes the pointer's events through EventSystems; elsewhere the pointer goes to where the
        // main camera sees the object or position, and a click presses the left mouse button there for a frame.
        private void Pointer(string target, bool click)
        {
            GameObject go = null;
            if (click && GUI.Click(target))
            {
                return;
            }
            if (!TryParseVector(target, out Vector3 position))
            {
                go = FindActive(target);
                if (go == null)
                {
                    _output.WriteLine($"No active object named {target}.");
                    return;
                }
                if (go.GetComponentInParent<Canvas>() != null || go.transform is RectTransform)
                {
                    PointerOnUI(go, click);
                    return;
                }
                Collider collider = go.GetComponentInChildren<Collider>();
                position = collider != null ? collider.bounds.center : go.transform.position;
            }
            Camera camera = Camera.main;
            Vector3 screen = camera != null ? camera.WorldToScreenPoint(position) : Vector3.zero;
            if (camera == null || screen.z <= 0f || screen.x < 0f || screen.y < 0f || screen.x > camera.pixelWidth || screen.y > camera.pixelHeight)
            {
                _output.WriteLine($"The camera does not see {target}.");
                return;
            }
            Hover(null, null);
            Vector3 pointer = new Vector3(screen.x, screen.y, 0f);
            if (click && Input.mousePosition != pointer)
            {
                // The mouse arrives a frame before it presses, as a hand moves it: a press that came
                // with the move would read as a drag of the globe.
                Input.mousePosition = pointer;
                RunFrames(1);
            }
            Input.mousePosition = pointer;
            if (click)
            {
                Input.PressMouseButton(0);
            }
        }

        private void PointerOnUI(GameObject go, bool click)
        {
            var data = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = go.transform.position,
            };
            Input.mousePosition = go.transform.position;
            Hover(go, data);
            if (!click)
            {
                return;
            }
            data.pressPosition = data.position;
            data.eligibleForClick = true;
            data.clickCount = 1;
            data.clickTime = Time.unscaledTime;
            data.rawPointerPress = go;
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? clickHandler;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (clickHandler == null)
            {
                _output.WriteLine($"Nothing takes a click on {go.name}.");
            }
            else if (data.pointerPress == clickHandler)
            {
                ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
            }
        }

        // The pointer is over the object and its parents: those it left are told so, those it entered too.
        private void Hover(GameObject go, PointerEventData data)
        {
            var now = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                now.Add(t.gameObject);
            }
            var exit = new PointerEventData(EventSystem.current);
            foreach (GameObject left in _hovered.Where(h => h != null && !now.Contains(h)))
            {
                ExecuteEvents.Execute(left, exit, ExecuteEvents.pointerExitHandler);
            }
            if (data != null)
            {
                data.pointerEnter = go;
                data.hovered.AddRange(now);
                foreach (GameObject entered in now.Where(h => !_hovered.Contains(h)))
                {
                    ExecuteEvents.Execute(entered, data, ExecuteEvents.pointerEnterHandler);
                }
            }
            _hovered.Clear();
            _hovered.AddRange(now);
        }

        // By name, or by the end of its path ("Panel/OK"); among several, one that takes a click, or the Nth
        // made of them with "NAME#N" (copies of one template share its name).
        private static GameObject FindActive(string name)
        {
            int hash = name.LastIndexOf('#');
            int index = hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) ? n - 1 : -1;
            name = index >= 0 ? name.Substring(0, hash) : name;
            List<GameObject> found = Object.FindObjectsOfType<Transform>()
                .Where(t => (t.name == name || (name.Contains('/') && PathOf(t).EndsWith("/" + name))) && !ScreenReport.Hidden(t))
                .Select(t => t.gameObject)
                .ToList();
            if (index >= 0)
            {
                return index < found.Count ? found[index] : null;
            }
            return found.FirstOrDefault(g => ExecuteEvents.GetEventHandler<IPointerClickHandler>(g) != null) ?? found.FirstOrDefault();
        }

        private static string PathOf(Transform t) => t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name;

        private static bool TryParseVector(string text, out Vector3 position)
        {
            position = Vector3.zero;
            string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var values = new float[3];
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts.Length != 3 || !float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }
            position = new Vector3(values[0], values[1], values[2]);
            return parts.Length == 3;
        }
    }
}
