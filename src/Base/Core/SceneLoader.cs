/*
 * Loads and unloads Unity scenes additively with a reference count per scene name, so a scene
 * stays loaded until every loader has released it. Coroutine variants wait on the async operations
 * through Timing; LoadScenes and UnloadScenes start them and return, with LoadScenes calling back
 * once Unity reports every missing scene loaded. Each call goes through GetDataForScene, which
 * creates the entry on first use.
 */
using System.Collections.Generic;
using Base.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Base.Core
{
  public class SceneLoader
  {
    private readonly Timing _timing;

    class SceneData
    {
      public Scene Scene;

      public int RefCount;
    }

    private readonly Dictionary<string, SceneData> _scenes = new Dictionary<string, SceneData>();

    public SceneLoader(Timing timing)
    {
      _timing = timing;
    }

    private SceneData GetDataForScene(string scene)
    {
      if (!_scenes.TryGetValue(scene, out var ret))
      {
        ret = new SceneData();
        _scenes.Add(scene, ret);
      }

      // Refreshed on every lookup, not only when the entry is created.
      ret.Scene = UnityUtil.GetBuildSceneByName(scene);
      return ret;
    }

    NextUpdate WaitToUnloadScene(string sceneName)
    {
      var ao = SceneManager.UnloadSceneAsync(sceneName);
      // When Unity returns no operation, ThisFrame is returned instead of a wait.
      return ao != null ? _timing.WaitFor(ao) : NextUpdate.ThisFrame;
    }

    private bool IsSceneLoaded(string sceneName)
    {
      sceneName = sceneName.ToLowerInvariant();
      for(int i = 0, scount = SceneManager.sceneCount; i < scount; i++)
      {
        var scene = SceneManager.GetSceneAt(i);
        if (scene.name.ToLowerInvariant() == sceneName)
          return true;
      }

      return false;
    }

    public IEnumerator<NextUpdate> LoadScenesCrt(bool forceLoad, params string[] scenes)
    {
      foreach (var sceneName in scenes)
      {
        var data = GetDataForScene(sceneName);
        data.RefCount++;
        if (data.RefCount == 1 || forceLoad)
        {
          LoadSceneMode loadMode = LoadSceneMode.Additive;
          if (forceLoad)
          {
            // Counts every tracked entry, this one included; when it is the only one, a Single
            // load replaces all open scenes, otherwise the existing copy is unloaded first and the
            // scene reloaded additively.
            if (_scenes.Count == 1)
            {   // We want this to be the only scene in the game; its a fresh load of everything
              // ForceLoad doesnt work well with additive, and its a clean load of everything so we can finish up,
              // make sure cleanup and other checks pass
              loadMode = LoadSceneMode.Single;
            }
            else // we are loading a game scene while others are loaded i.e. Main game wants to load Game, Remove Game
            { // We must wait for any pending unloaded scenes to complete
              yield return WaitToUnloadScene(sceneName);
            }
          }
          
          // Without forceLoad, a first reference to a scene that is already open skips the load
          // but still keeps its count.
          if (!forceLoad && data.Scene.isLoaded)
            continue;

          Debug.Log($"Loading scene {sceneName} {loadMode}");
          yield return _timing.WaitFor(SceneManager.LoadSceneAsync(sceneName, loadMode));
        }
        else
        {
          // Later references do not load again; they wait frame by frame until the scene reports
          // loaded.
          while (!data.Scene.isLoaded)
            yield return NextUpdate.NextFrame;
        }
      }
    }

    public void LoadScenes(System.Action onScenesLoaded, params string[] scenes)
    {
      List<string> unloadedScenes = new List<string>();
      foreach(var scene in scenes)
      {
        var data = GetDataForScene(scene);
        if(!data.Scene.isLoaded)
        {
          unloadedScenes.Add(scene);
          // Only a scene with no prior reference starts a load; another caller's pending load is
          // just awaited through the list.
          if(data.RefCount == 0)
          {
        		Debug.Log($"Loading scene {scene} {LoadSceneMode.Additive}");
          	SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
          }
        }

        data.RefCount++;
      }

      if(unloadedScenes.Count == 0)
      {
        onScenesLoaded();
        return;
      }

      UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = null;
      onLoaded = (s, m) =>
      {
        // Entries are matched against s.name, so scenes must be passed by the name Unity reports.
        unloadedScenes.Remove(s.name);
        if(unloadedScenes.Count > 0)
          return;
        SceneManager.sceneLoaded -= onLoaded;
        onScenesLoaded();        
      };
      SceneManager.sceneLoaded += onLoaded;
    }
	  	 

    public IEnumerator<NextUpdate> UnloadScenesCrt(params string[] scenes)
    {
      foreach (var sceneName in scenes)
      {
        var data = GetDataForScene(sceneName);
        // Only the last release unloads; the entry is dropped after the unload finishes so a later
        // load starts from zero.
        if (--data.RefCount == 0)
        {
          yield return WaitToUnloadScene(sceneName);
          _scenes.Remove(sceneName);
        }
      }
    }

    public void UnloadScenes(params string[] scenes)
    {
      foreach (var scene in scenes)
      {
        var data = GetDataForScene(scene);
        if (--data.RefCount == 0)
        {
          SceneManager.UnloadSceneAsync(scene);
          _scenes.Remove(scene);
        }
      }
    }
	}
}
