using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewStates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class NewGameTests
    {
        private sealed class ErrorLog : ILogHandler
        {
            public readonly List<string> Errors = new List<string>();

            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                if (logType == LogType.Error || logType == LogType.Exception || logType == LogType.Assert)
                    Errors.Add(args == null || args.Length == 0 ? format : string.Format(format, args));
            }

            public void LogException(Exception exception, Object context)
            {
                Errors.Add(exception.ToString());
            }
        }

        [Fact]
        public void ANewGamesGeoscapePassesGameTimeAndCompletesAQueuedResearchThatRevealsTheNext()
        {
            string root = Directory.CreateTempSubdirectory("geoscape").FullName;
            Directory.CreateSymbolicLink(Path.Combine(root, "Data"), RepositoryData());
            string previousRoot = Application.rootPath;
            ILogHandler previousLog = Debug.unityLogger.logHandler;
            var log = new ErrorLog();
            Application.rootPath = root;
            Debug.unityLogger.logHandler = log;
            try
            {
                SceneManager.LoadScene("Boot");
                RunUntilActive("AcceptButton", log).GetComponent<Button>().onClick.Invoke();
                RunUntilActive("OKButton", log).GetComponent<PhoenixGeneralButton>().PointerClicked();
                RunUntilActive("ExitButton", log);

                // What the new game settings' Start does with the campaign mode's binding.
                PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
                game.FinishLevel(new PlayNewGameResult { LevelSceneBinding = game.Def.GameModeDefs[0].LevelSceneBinding });

                RunUntil(() => GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>()?.View.CurrentViewState is UIStateVehicleSelected, "the geoscape", log);
                Click(RunUntilActive("ResearchButton", log));
                Click(RunUntilActive("AddToQueueButton", log));
                Click(RunUntilActive("GeoscapeButton", log));
                GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
                DateTime start = level.Timing.Now.DateTime;
                // The campaign starts at the game def's start time, not at the calendar's zero.
                Assert.Equal(2047, start.Year);
                Click(RunUntilActive("PauseTimeButton", log));

                ResearchElement[] research = level.PhoenixFaction.Research.AllResearchesArray;
                Assert.True(research[0].IsInProgress);
                RunUntilActive("NewResearchesButton", log);

                Assert.True(research[0].IsCompleted);
                Assert.True(research[1].IsUnlocked);
                Assert.True(level.Timing.Now.DateTime >= start.AddHours(2));
                Assert.Empty(log.Errors);
            }
            finally
            {
                foreach (GameObject go in Object.FindObjectsOfType<GameObject>().Where(go => go.transform.parent == null))
                    Object.DestroyImmediate(go);
                Debug.unityLogger.logHandler = previousLog;
                Application.rootPath = previousRoot;
                Directory.Delete(root, true);
            }
        }

        // As the player's pointer clicks a control: the button and the game's own button both take it.
        private static void Click(GameObject go)
        {
            var data = new PointerEventData(EventSystem.current) { eligibleForClick = true, clickCount = 1, rawPointerPress = go };
            data.hovered.Add(go);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
        }

        private static GameObject RunUntilActive(string name, ErrorLog log)
        {
            GameObject found = null;
            RunUntil(() => (found = Object.FindObjectsOfType<GameObject>().FirstOrDefault(go => go.name == name && go.activeInHierarchy)) != null, name, log);
            return found;
        }

        private static void RunUntil(Func<bool> condition, string what, ErrorLog log)
        {
            for (int frame = 0; frame < 600; frame++)
            {
                EngineLoop.RunFrame(1f / 30f);
                if (condition())
                    return;
            }
            Assert.Fail($"{what} never showed. Errors: {string.Join("\n", log.Errors)}");
        }

        private static string RepositoryData()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Data", "README.md")))
                    return Path.Combine(dir.FullName, "Data");
            }
            throw new DirectoryNotFoundException("Data/ of the repository");
        }
    }
}
