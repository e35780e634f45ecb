/*
 * Keeps the geoscape level's scene-object references and switches between its two scene roots,
 * Geoscape and SquadBay. Awake builds the lookup from enum value to root transform that
 * ActivateScene depends on, so ActivateScene must not run before Awake. Roots that are not
 * requested get their lights turned off through their LightHolder. Of those, only the SquadBay
 * root is also deactivated, so the globe stays loaded but unlit while the squad bay is shown.
 * Start records the character rig's starting rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  public class GeoSceneReferences : MonoBehaviour
  {
    public Transform Geoscape;
    public Transform SunSystem;
    public SphereCollider GlobeCollider;
    public Transform VehiclesContainer;
    public Transform SitesContainer;
    public Transform OthersContainer;
    public Transform MarkersContainer;
    public Transform PathsContainer;
    public Transform SquadBay;
    public Transform CharBuilderPlatform;
    public Transform CharRigRoot;
    public Transform GeoscapeYRotation;
    public GameObject Mist;
    public GeoscapeScannerHistoryPreview ScannerHistoryPreviewObject;
    /// <summary>
    /// Filled in Awake with exactly two entries, so ActivateScene only accepts Geoscape or
    /// SquadBay.
    /// </summary>
    private Dictionary<ActiveSceneReference, Transform> _scenes;

    public Quaternion CharRigRootDefaultRotation { get; private set; }

    private void Awake()
    {
      this._scenes = new Dictionary<ActiveSceneReference, Transform>()
      {
        {
          ActiveSceneReference.Geoscape,
          this.Geoscape
        },
        {
          ActiveSceneReference.SquadBay,
          this.SquadBay
        }
      };
    }

    /// <summary>
    /// Read in Start rather than Awake, after every object's Awake has run.
    /// </summary>
    private void Start() => this.CharRigRootDefaultRotation = this.CharRigRoot.rotation;

    /// <summary>
    /// Looks up the object by its name "SceneReferences". Unity's GameObject.Find returns null when
    /// no object has that name.
    /// </summary>
    public static GeoSceneReferences GetFromCurrentScene() =>
      GameObject.Find("SceneReferences").GetComponent<GeoSceneReferences>();

    public void ActivateScene(ActiveSceneReference activeScene)
    {
      GameObject sceneRoot = null;
      foreach (KeyValuePair<ActiveSceneReference, Transform> scene in this._scenes)
      {
        if (scene.Key != activeScene)
        {
          sceneRoot = scene.Value.gameObject;
          sceneRoot.GetComponent<LightHolder>().SetLightsEnabled(false);
          // The Geoscape root is never deactivated here, only darkened. The activeInHierarchy
          // check skips redundant SetActive calls.
          if (scene.Key != ActiveSceneReference.Geoscape && sceneRoot.activeInHierarchy)
            sceneRoot.SetActive(false);
        }
      }
      GameObject go = this._scenes[activeScene].transform.gameObject;
      go.GetComponent<LightHolder>().SetLightsEnabled(true);
      // An already-active root, such as Geoscape, only has its lights turned back on.
      if (go.activeInHierarchy)
        return;
      go.SetActive(true);
    }

    public enum ActiveSceneReference
    {
      Geoscape,
      SquadBay,
    }
  }
}
