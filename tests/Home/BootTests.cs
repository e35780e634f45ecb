using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Home.View;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Home
{
    [Collection("EngineLoop")]
    public class BootTests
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
        public void TheBootSceneStartsTheGameAndAFirstRunGoesThroughTheLicenceAndTelemetryToTheMainMenu()
        {
            string root = Directory.CreateTempSubdirectory("boot").FullName;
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

        [Fact]
        public void NewGameAndStartLeaveTheMenuForTheGeoscapeWithTheChosenSettings()
        {
            string root = Directory.CreateTempSubdirectory("newgame").FullName;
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

                RunUntilActive("GameModeButton(Clone)", log).GetComponent<Button>().onClick.Invoke();
                RunUntilActive("StartButton", log).GetComponent<Button>().onClick.Invoke();
                for (int frame = 0; frame < 300 && !(GameUtl.CurrentLevel()?.LevelParams is GeoscapeGameParams); frame++)
                    EngineLoop.RunFrame(1f / 30f);

                var geoscape = GameUtl.CurrentLevel()?.LevelParams as GeoscapeGameParams;
                Assert.True(geoscape != null, $"The game did not reach the geoscape. Errors: {string.Join("\n", log.Errors)}");
                Assert.Same(GameUtl.GameComponent<SharedData>().DifficultyLevels[1], geoscape.Difficulty);
                Assert.True(geoscape.TutorialEnabled);
                Assert.Null(Object.FindObjectOfType<HomeScreenView>());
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

        private static GameObject RunUntilActive(string name, ErrorLog log)
        {
            for (int frame = 0; frame < 300; frame++)
            {
                EngineLoop.RunFrame(1f / 30f);
                GameObject found = Object.FindObjectsOfType<GameObject>().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
                if (found != null)
                    return found;
            }
            Assert.Fail($"{name} never showed. Errors: {string.Join("\n", log.Errors)}");
            return null;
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
