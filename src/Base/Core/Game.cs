using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.XPath;
using Base.Defs;
using Base.Levels;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.ReportIssueGui;
using PhoenixPoint.Common.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Base.Core {
    /// <summary>
    /// Runs before GameStarter95 (-95), so Initialize has prepared the start binding before it is
    /// consumed.
    /// </summary>
    [DefaultExecutionOrder(-150)]
    public abstract class Game : DefineableBehavior, IDebugInfoWriter {
        public static string Tag = "GameController";

        [NonSerialized] public readonly List<Level> Levels = new List<Level>();
        private Level _currentLevel;
        private bool _gameStarted;
        private LevelSceneBinding _startLevelSceneBinding;

        protected abstract void StartGame(LevelSceneBinding levelSceneBinding);
        protected abstract void StopGame();

        public GameDef GameDef => this.Def<GameDef>(); 
        public LevelDef DefaultLevelDef => GameDef.DefaultLevelDef;
        public DefRepository Repo { get; private set; }
        public Timing Timing { get; private set; }
        public SceneLoader SceneLoader { get; private set; }

        public delegate void AddRemoveLevelEventHandler(Level level);

        public event AddRemoveLevelEventHandler AddLevelEvent;
        public event AddRemoveLevelEventHandler RemoveLevelEvent;
        public Level CurrentLevel {
            get => _currentLevel;
            set {
                if (_currentLevel != value) {
                    _currentLevel = value;
                }
            }
        }

        public override void Initialize() {
            base.Initialize();
            // A second game controller, e.g. one brought in by a newly loaded scene, disables
            // itself so only one instance stays alive.
            if (GameObject.FindGameObjectsWithTag(Tag).Length > 1) {
                gameObject.SetActive(false);
                return;
            }
            var levelScene = LevelScene.FindInScene();
            if (levelScene == null) {
                throw new InvalidOperationException($"Cannot start {this} from this scene: LevelScene object is missing");
            }
            var levelSceneBinding = levelScene.LevelSceneDef?.Binding;
            if (levelSceneBinding == null) {
                throw new InvalidOperationException($"Cannot start {this} from this scene: LevelSceneBinding is not set properly in the LevelScene object");
            }
            // A params def set on the scene takes priority over the level def's default params.
            LevelParamsDef levelParamsDef = levelScene.LevelParamsDef;
            if (levelParamsDef == null) {
                levelParamsDef = levelSceneBinding.LevelDef?.DefaultLevelParamsDef;
            }
            if (levelParamsDef == null) {
                throw new InvalidOperationException($"Cannot start {this} from this scene: Cannot find valid LevelParamsDef for this scene");
            }

            // Stored and not started here; startup waits for GameStarter95's Awake.
            _startLevelSceneBinding = levelSceneBinding.CloneAndAddLevelParams(levelParamsDef.LevelParams);

            // Detaching first lets DontDestroyOnLoad apply, since it only affects root objects.
            transform.SetParent(null);
            DontDestroyOnLoad(this);

            // Replaces the starting scene; the game object lives on through DontDestroyOnLoad.
            if (!string.IsNullOrEmpty(GameDef.BaseScene.ScenePath)) {
                Debug.Log($"Loading scene {GameDef.BaseScene.SceneName} {LoadSceneMode.Single}");
                SceneManager.LoadScene(GameDef.BaseScene.SceneName);
            }

            // Wraps the current log handler and records this thread as the main thread.
            var logFormatter = new UnityTools.LogFormatter(Debug.unityLogger.logHandler, System.Threading.Thread.CurrentThread);
            Debug.unityLogger.logHandler = logFormatter;
            
            var commands = ReadCommandsLineArgs();
            ApplyCommandLineArgs(commands);
            
            gameObject.tag = Tag;
            Repo = GetComponent<DefRepository>();
            Timing = GetComponent<TimeSource>().Timing;
            SceneLoader = new SceneLoader(Timing);
            
            GameConsole.Init();
            var gameConsoleWindow = GameConsoleWindow.Create();
            ReportIssueWindow.Create();
            string consoleStyleName = PlayerPrefs.GetString("DebugConsoleStyleName", "Default");
            GameConsoleWindow.ChangeConsoleVisualStyle(gameConsoleWindow, consoleStyleName);
        }

        /// <summary>
        /// Stop logic and native shutdown run only if StartGame actually ran.
        /// </summary>
        public override void Done() {
            base.Done();
            if (_gameStarted) {
                StopGame();

                if (CUtils.IsNativeCodeLoaded()) {
                    CUtils.FinishNativeCode();
                }
            }
        }

        public static Game FindInScene() {
            var gameObject = GameObject.FindGameObjectWithTag(Tag);
            return gameObject != null ? gameObject.GetComponent<Game>() : null;
        }

        /// <summary>
        /// Runs once: the binding is cleared after starting, so later calls do nothing.
        /// </summary>
        public void StartGameAtExactlyTheRightMoment() {
            if (_startLevelSceneBinding != null) {
                StartGame(_startLevelSceneBinding);
                _startLevelSceneBinding = null;
                _gameStarted = true;
            }
        }

        public bool HasAnyLevels => Levels.Count > 0;

        /// <summary>
        /// Returns null, and logs it, when the object belongs to no level.
        /// </summary>
        public Level GetContainingLevel(GameObject obj) {
            // Actor roots such as /TacticalActors are kept through DontDestroyOnLoad: they belong to the current level.
            var level = Levels.FirstOrDefault(l => l.ContainsObject(obj)) ?? (obj.scene.name == "DontDestroyOnLoad" ? CurrentLevel : null);
            if (level == null) {
                Debug.Log("Game.GetContainingLevel() could not find level of object "+obj.name+" from scene "+obj.scene.name);
                return null;
            }
            return level;
        }

        public Level GetContainingLevel(Scene scene) {
            var level = Levels.FirstOrDefault(l => l.ContainsScene(scene));
            if (level == null) {
                Debug.Log("Game.GetContainingLevel() could not find owning level of scene "+scene.name);
            }
            return level;
        }

        public void LoadAndSetCurrent(LevelSceneBinding levelScene, bool unloadCurrentLevel = true, bool forceLoad = false) {
            Timing.Start(LoadAndSetCurrentCrt(levelScene, unloadCurrentLevel, forceLoad));
        }

        /// <summary>
        /// Order matters: the previous level is deactivated before it is unloaded, and the new one
        /// loads before it becomes current.
        /// </summary>
        public IEnumerator<NextUpdate> LoadAndSetCurrentCrt(LevelSceneBinding levelScene, bool unloadCurrentLevel = true, bool forceLoad = false) {
            var prevLevel = CurrentLevel;
            if (prevLevel != null) {
                // Cleared first, so CurrentLevel is null for the whole transition.
                CurrentLevel = null;
                yield return Timing.Call(prevLevel.SetCurrentCrt(false));
                // When unloadCurrentLevel is false, the old level stays in Levels.
                if (unloadCurrentLevel) {
                    yield return Timing.Call(prevLevel.UnloadCrt());
                    RemoveLevel(prevLevel);
                }
            }
            var level = CreateLevel(levelScene);
            if (level.CurrentState != Level.State.Loaded) {
                // Waits one frame after creation before loading starts.
                yield return NextUpdate.NextFrame;
                yield return Timing.Call(level.LoadCrt(levelScene, forceLoad));
            }
            CurrentLevel = level;
            yield return Timing.Call(level.SetCurrentCrt(true));
        }

        protected void QuitGame() {
            GetComponent<LevelSwitchCurtainController>().DropCurtain(delegate() {
                Application.Quit();
            });
        }

        private bool ContainsLevel(Level level) {
            // Levels are compared by object name, not reference.
            return Levels.Any(l => l.name == level.name);
        }

        private Level CreateLevel(LevelSceneBinding levelScene) {
            var level = AddLevel(levelScene.LevelDef);
            level.Scenes.AddRange(levelScene.LevelScenes);
            return level;
        }

        private Level AddLevel(LevelDef levelDef) {
            var level = Repo.Instantiate<Level>(levelDef);
            // Levels outlive scene switches and are released only through RemoveLevel.
            DontDestroyOnLoad(level);
            Levels.Add(level);
            AddLevelEvent?.Invoke(level);
            return level;
        }

        private void RemoveLevel(Level level) {
            // Listeners are notified while the level is still in the list and not yet destroyed.
            RemoveLevelEvent?.Invoke(level);
            if (CurrentLevel == level) {
                CurrentLevel = null;
            }
            Levels.Remove(level);
            Repo.Destroy(level);
        }
        
        private string[] ReadCommandsLineArgs() {
            List<string> commands = new List<string>();
            foreach (var arg in Environment.GetCommandLineArgs()) {
                // Throws on an empty argument. Every dash is stripped, so "-overrideResolution
                // 1680x1050 window" becomes "overrideResolution 1680x1050 window".
                if (arg[0] == '-') {
                    commands.Add(arg.Replace("-", string.Empty));
                }
            }
            return commands.ToArray();
        }
        
        private void ApplyCommandLineArgs(string[] commands) {
            foreach (var command in commands) {
                if (command.Contains("overrideResolution")) {
                    OverrideScreenResolution(command);
                }
                // Dashes are stripped from the whole argument, so an address given here has none.
                if (command.StartsWith("telemetryUrl=")) {
                    AmplitudeWebClient.AmplitudeApiUri = command.Substring("telemetryUrl=".Length);
                }
                if (command.StartsWith("trackerUrl=")) {
                    Base.Utils.Web.JiraWebApi.TrackerUri = command.Substring("trackerUrl=".Length);
                }
            }
        }

        private void OverrideScreenResolution(string commandArg) {
            // Expects exactly three space-separated parts: name, WIDTHxHEIGHT, and mode; any other
            // count is silently ignored.
            var splitArgs = commandArg.Split(' ');
            if (splitArgs.Length == 3) {
                var resolutionStr = splitArgs[1]; // split our resolution into two parts ("1680x1050" to "1680" and "1050")
                var fullscreenModeStr = splitArgs[2];
                var resolutions = resolutionStr.Split('x');

                // An unknown mode string falls back to FullScreenWindow.
                FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;

                switch (fullscreenModeStr) {
                    case "fullscreenWindow":
                        fullScreenMode = FullScreenMode.FullScreenWindow;
                        break;
                    case "fullscreenExclusive":
                        fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                        break;
                    case "window": 
                        fullScreenMode = FullScreenMode.Windowed;
                        break;
                    case "maxWindow": 
                        fullScreenMode = FullScreenMode.MaximizedWindow;
                        break;
                }
                
                if (!Int32.TryParse(resolutions[0], out int width)) {
                    Debug.Log("Invalid override resolution parameter. Specified width screen resolution is not an integer.");
                    return;
                }
                
                // "1680" alone has no height part and is rejected, so no resolution is applied.
                if (resolutions.Length < 2 || !Int32.TryParse(resolutions[1], out int height)) {
                    Debug.Log("Invalid override resolution parameter. Specified height screen resolution is not an integer.");
                    return;
                }

                Screen.SetResolution(width, height, fullScreenMode);
                Debug.Log($"Screen resolution was set by command line parameters. Override resolution - {width}x{height} @ {fullScreenMode}.");

            }
        }

        public void WriteDebugInfo(TextWriter writer, string prefix) {
            writer.WriteLine(prefix + "[Game]");
            // Other debug writers on this object are nested under the [Game] header; this instance
            // is excluded to avoid recursing into itself.
            foreach(var debugInfoWriter in GetComponents<IDebugInfoWriter>().Except(Global.Enumerate(this))) {
                debugInfoWriter.WriteDebugInfo(writer, prefix + "  ");
            }
            writer.WriteLine(prefix + "  Levels: " + Levels.Count);
            writer.WriteLine(prefix + "  CurrentLevel: " + CurrentLevel);
            foreach (var level in Levels) {
                level.WriteDebugInfo(writer, prefix + "    ");
            }
        }
    }
}
