/*
 * Writes JSON data files into a fresh temporary folder, points Application.rootPath at it, and
 * checks what the engine builds from those files. The first test loads a scene whose objects find
 * their defs and prefabs by name, then checks the built objects, the prefab's component references
 * and copies made from it. The second test loads one def through Resources that has an unknown
 * reference and a repeated def name, then checks that the errors are logged and the rest still
 * loads. Because the tests share the "EngineLoop" collection, xUnit never runs them in parallel
 * with the other classes that change global engine state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityTools.UI;
using Xunit;

namespace Tests.Base
{
    [Collection("EngineLoop")]
    public class DataLoadingTests
    {
        /// <summary>
        /// Keeps a formatted copy of each LogType.Error message and the message of each logged
        /// exception; every other log type is dropped.
        /// </summary>
        private sealed class LogCollector : ILogHandler
        {
            public readonly List<string> Errors = new List<string>();

            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) {
                if (logType == LogType.Error) Errors.Add(string.Format(format, args));
            }

            public void LogException(Exception exception, UnityEngine.Object context) => Errors.Add(exception.Message);
        }

        /// <summary>Points the engine at a new data folder holding the given files (path from Data/, text).</summary>
        private static void UseData(params (string Path, string Text)[] files) {
            // A GUID-named folder means each call starts from an empty data folder, so files
            // written by earlier tests can't be picked up.
            string root = Path.Combine(Path.GetTempPath(), "data-loading-" + Guid.NewGuid().ToString("N"));
            foreach (var (path, text) in files) {
                string file = Path.Combine(root, "Data", path);
                // Creates nested folders such as Defs/Test before the file is written into them.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, text);
            }
            Application.rootPath = root;
        }

        /// <summary>
        /// Prefab whose UIElementStateToggle names its two children: the Toggle "Switch", which
        /// starts on, and the element "Content" that the toggle drives.
        /// </summary>
        private const string Panel = @"{ ""name"": ""Panel"",
            ""components"": [ { ""$type"": ""UIElementStateToggle"", ""Toggle"": ""Switch"", ""Element"": ""Content"" } ],
            ""children"": [ { ""name"": ""Switch"", ""components"": [ { ""$type"": ""Toggle"", ""isOn"": true } ] }, { ""name"": ""Content"" } ] }";

        [Fact]
        public void ASceneLoadBuildsItsObjectsWithTheirDefsAndPrefabs() {
            UseData(
                ("Defs/Test/Defs.json", @"[ { ""$type"": ""DefRepositoryDef"", ""name"": ""Repo"" },
                    { ""$type"": ""ViewComponentDef"", ""name"": ""View"" },
                    { ""$type"": ""ComponentSetDef"", ""name"": ""Set"", ""GameObjectTag"": { ""_name"": ""Decoration"" }, ""Components"": [ ""View"" ] },
                    { ""$type"": ""ExplosionEffectDef"", ""name"": ""Blast"", ""CameraShake"": ""Panel"" } ]"),
                ("Prefabs/Test/Panel.json", Panel),
                ("Scenes/LoadingTest.json", @"{ ""objects"": [
                    { ""name"": ""Game"", ""tag"": ""GameController"", ""components"": [ { ""$type"": ""DefRepository"", ""DefRepositoryDef"": ""Repo"" } ] },
                    { ""prefab"": ""Panel"", ""name"": ""ScenePanel"" } ] }"));

            SceneManager.LoadScene("LoadingTest");
            // Runs one frame so the scene load finishes before its objects are looked up.
            EngineLoop.RunFrame(0.1f);

            var repo = GameObject.Find("Game").GetComponent<DefRepository>();
            var setDef = repo.GetAllDefs<ComponentSetDef>().Single();
            // The JSON gives the def no Guid, so the Guid is read from the loaded def and the def
            // is then fetched back by it.
            var set = repo.Instantiate<ComponentSet>(repo.GetDef(setDef.Guid));
            Assert.Equal("Decoration", set.gameObject.tag);
            Assert.Same(repo.GetAllDefs<ViewComponentDef>().Single(), set.GetComponent<ViewComponent>().BaseDef);

            var scenePanel = GameObject.Find("ScenePanel").GetComponent<UIElementStateToggle>();
            // Turning the toggle off must deactivate Content, which shows the names in the scene
            // instance were wired to its own children.
            scenePanel.Toggle.isOn = false;
            Assert.False(scenePanel.transform.Find("Content").gameObject.activeSelf);

            var prefab = repo.GetAllDefs<ExplosionEffectDef>().Single().CameraShake;
            var copy = UnityEngine.Object.Instantiate(prefab).GetComponent<UIElementStateToggle>();
            // The copy's Element must be the copy's own Content, not the prefab's, and the copy
            // keeps the prefab's isOn value of true.
            Assert.Same(copy.transform.Find("Content").gameObject, copy.Element);
            Assert.True(copy.Toggle.isOn);
            Assert.True(prefab.transform.Find("Content").gameObject.activeSelf);
            // Removes the built set and loads "Empty" so the next test in the collection starts
            // with no objects from this scene.
            UnityEngine.Object.DestroyImmediate(set.gameObject);
            SceneManager.LoadScene("Empty");
            EngineLoop.RunFrame(0.1f);
        }

        [Fact]
        public void AnUnknownNameOrATakenDefNameIsReportedWithItsFileAndTheRestLoads() {
            UseData(
                ("Defs/Test/Damage.json", @"[ { ""$type"": ""DamageEffectDef"", ""name"": ""Damage"" }, { ""$type"": ""DamageEffectDef"", ""name"": ""Damage"" } ]"),
                ("Resources/Effects/Blast.json", @"{ ""$type"": ""ExplosionEffectDef"", ""name"": ""Blast"", ""CameraShake"": ""Nowhere"", ""DamageEffect"": ""Damage"" }"));
            var log = new LogCollector();
            ILogHandler handler = Debug.unityLogger.logHandler;
            // The global log handler is swapped only around the load, and the finally block puts
            // it back even if Load throws.
            Debug.unityLogger.logHandler = log;
            ExplosionEffectDef blast;
            try {
                blast = Resources.Load<ExplosionEffectDef>("Effects/Blast");
            } finally {
                Debug.unityLogger.logHandler = handler;
            }

            Assert.Equal("Damage", blast.DamageEffect.name);
            // The reference to 'Nowhere' resolves to nothing, so the field stays null while the
            // valid DamageEffect reference still loads.
            Assert.Null(blast.CameraShake);
            Assert.Contains(log.Errors, e => e.Contains("Blast.json: CameraShake: nothing named 'Nowhere'"));
            // "[1]name" points at the second entry of the array, the one whose name is already
            // taken.
            Assert.Contains(log.Errors, e => e.Contains("Damage.json: [1]name: a def named 'Damage' is already in"));
        }
    }
}
