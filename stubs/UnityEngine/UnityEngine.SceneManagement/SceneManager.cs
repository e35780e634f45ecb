// Stand-in of the Unity engine's SceneManager. Loading a scene by name or path gives, on the next frame
// (EngineLoop.RunFrame), a loaded scene of that name with the objects of Data/Scenes/NAME.json
// (GameData), awake, or an empty one where there is no such file, with its sceneLoaded event and
// AsyncOperation; a Single load destroys the objects of the other scenes except those kept by
// DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public string Path;
            public bool IsLoaded;
            public readonly List<Transform> Roots = new List<Transform>();
        }

        private sealed class PendingOperation
        {
            public AsyncOperation Operation;
            public string SceneName;
            public SceneData Unload;
            public LoadSceneMode Mode;
        }

        private static readonly List<SceneData> LoadedScenes = new List<SceneData>();
        private static readonly List<PendingOperation> Pending = new List<PendingOperation>();
        private static SceneData dontDestroyOnLoadScene;
        private static SceneData activeScene;
        private static int lastHandle;

        /// <summary>
        /// Only this event is raised here. Unity also raises sceneUnloaded and activeSceneChanged,
        /// which this stub lacks.
        /// </summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (activeScene == null)
                {
                    activeScene = CreateScene("Untitled", string.Empty);
                    LoadedScenes.Add(activeScene);
                }
                return activeScene;
            }
        }

        public static int sceneCount
        {
            get
            {
                _ = ActiveSceneData;
                return LoadedScenes.Count;
            }
        }

        /// <summary>
        /// This is fixed at 0 here, while Unity gives the number of scenes in the build settings.
        /// </summary>
        public static int sceneCountInBuildSettings => 0;

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !LoadedScenes.Contains(scene.Data))
            {
                return false;
            }
            activeScene = scene.Data;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            _ = ActiveSceneData;
            return new Scene(LoadedScenes[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            _ = ActiveSceneData;
            return new Scene(LoadedScenes.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.Path, name, StringComparison.OrdinalIgnoreCase)));
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            _ = ActiveSceneData;
            return string.IsNullOrEmpty(scenePath)
                ? default
                : new Scene(LoadedScenes.FirstOrDefault(s => string.Equals(s.Path, scenePath, StringComparison.OrdinalIgnoreCase)));
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            Pending.Add(new PendingOperation { Operation = operation, SceneName = sceneName, Mode = mode });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !LoadedScenes.Contains(scene.Data))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (LoadedScenes.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + scene.name + " is not supported.");
                return null;
            }
            var operation = new AsyncOperation();
            Pending.Add(new PendingOperation { Operation = operation, Unload = scene.Data });
            return operation;
        }

        /// <summary>Called by EngineLoop at the start of a frame: finishes the loads and unloads requested before it.</summary>
        internal static void ProcessPendingOperations()
        {
            foreach (PendingOperation pending in Pending.ToArray())
            {
                // A load held back by allowSceneActivation does not hold back the operations
                // queued after it here. In Unity they wait until it is let through.
                if (pending.Unload == null && !pending.Operation.allowSceneActivation)
                {
                    pending.Operation.progress = 0.9f;
                    continue;
                }
                Pending.Remove(pending);
                if (pending.Unload != null)
                {
                    Unload(pending.Unload);
                }
                else
                {
                    Load(pending.SceneName, pending.Mode);
                }
                pending.Operation.Complete();
            }
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            bool isPath = sceneName.Contains("/") || sceneName.EndsWith(".unity", StringComparison.OrdinalIgnoreCase);
            SceneData scene = CreateScene(isPath ? System.IO.Path.GetFileNameWithoutExtension(sceneName) : sceneName, isPath ? sceneName : string.Empty);
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in LoadedScenes.ToArray())
                {
                    Unload(loaded);
                }
                LoadedScenes.Clear();
                activeScene = scene;
                Time.LevelLoaded();
            }
            LoadedScenes.Add(scene);
            GameData.BuildScene(scene);
            sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        private static void Unload(SceneData scene)
        {
            foreach (Transform root in scene.Roots.ToArray())
            {
                Object.DestroyImmediate(root.gameObject);
            }
            scene.IsLoaded = false;
            LoadedScenes.Remove(scene);
            if (activeScene == scene)
            {
                activeScene = LoadedScenes.FirstOrDefault();
            }
        }

        /// <summary>Destroys the objects of every scene and of DontDestroyOnLoad, and forgets the scenes and the loads not yet done (EngineLoop.NewLaunch).</summary>
        internal static void UnloadAll()
        {
            IEnumerable<SceneData> scenes = dontDestroyOnLoadScene == null ? LoadedScenes : LoadedScenes.Append(dontDestroyOnLoadScene);
            foreach (SceneData scene in scenes.ToArray())
            {
                Unload(scene);
            }
            Pending.Clear();
            LoadedScenes.Clear();
            dontDestroyOnLoadScene = null;
            activeScene = null;
        }

        private static SceneData CreateScene(string name, string path) =>
            new SceneData { Handle = ++lastHandle, Name = name, Path = path, IsLoaded = true };

        // ---- roots, used by GameObject and Transform ----

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.ownScene = scene;
            scene.Roots.Add(go.transform);
        }

        internal static void RemoveRoot(GameObject go)
        {
            go.ownScene?.Roots.Remove(go.transform);
            go.ownScene = null;
        }

        internal static List<Transform> RootTransforms(SceneData scene) => scene?.Roots ?? new List<Transform>();

        internal static void MoveToDontDestroyOnLoad(GameObject go)
        {
            if (dontDestroyOnLoadScene == null)
            {
                dontDestroyOnLoadScene = CreateScene("DontDestroyOnLoad", string.Empty);
            }
            RemoveRoot(go);
            AddRoot(go, dontDestroyOnLoadScene);
        }

        /// <summary>Every GameObject of the loaded scenes and of DontDestroyOnLoad, parents before children.</summary>
        internal static List<GameObject> AllLoadedGameObjects()
        {
            var result = new List<GameObject>();
            IEnumerable<SceneData> scenes = dontDestroyOnLoadScene == null ? LoadedScenes : LoadedScenes.Append(dontDestroyOnLoadScene);
            foreach (SceneData scene in scenes.ToArray())
            {
                foreach (Transform root in scene.Roots.ToArray())
                {
                    AddWithDescendants(root, result);
                }
            }
            return result;
        }

        private static void AddWithDescendants(Transform transform, List<GameObject> result)
        {
            result.Add(transform.gameObject);
            foreach (Transform child in transform.ChildList)
            {
                AddWithDescendants(child, result);
            }
        }
    }
}
