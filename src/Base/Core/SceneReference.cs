/*
 * Refers to a scene by its asset path, serialized both by Unity and by the game's serializer, and
 * resolves it to a loaded Scene. GetScene tries the full path first and falls back to the name;
 * IsSameScene compares names case-insensitively.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Base.Core
{
  using Serialization.General;

  [Serializable]
  [SerializeType]
  public struct SceneReference
  {
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old field name ScenePath readable.
    /// </summary>
    [SerializeField, SerializeMember, FormerlySerializedAs("ScenePath")]
    string _scenePath;

    bool _pathNormalized;

    public string ScenePath
    {
      get
      {
        NormalizePath();
        return _scenePath;
      }
      set
      {
        _scenePath = value;
        _pathNormalized = false;
        NormalizePath();
      }
    }

    public Scene Scene => GetScene();

    /// <summary>
    /// For example Levels/Intro.unity gives Intro.
    /// </summary>
    public string SceneName => Path.GetFileNameWithoutExtension(ScenePath);

    public Scene GetScene()
    {
      var scene = SceneManager.GetSceneByPath(ScenePath);
      if (scene.IsValid())
        return scene;
      else
        return SceneManager.GetSceneByName(SceneName);
    }

    public bool IsSameScene(Scene scene)
    {
      return scene.IsValid() && StringComparer.OrdinalIgnoreCase.Equals(SceneName, scene.name);
    }

    void NormalizePath()
    {
    }
  }
}
