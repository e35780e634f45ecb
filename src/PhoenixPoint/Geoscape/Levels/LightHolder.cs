/*
 * Collects every Light under the listed parents at Start and switches them on or off by activating
 * or deactivating their GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  public class LightHolder : MonoBehaviour
  {
    public Transform[] LightParents;

    private void Start()
    {
      this.Lights.Clear();
      foreach (Transform lightParent in this.LightParents)
        this.Lights.AddRange((IEnumerable<Light>) lightParent.gameObject.GetComponentsInChildren<Light>());
    }

    public void SetLightsEnabled(bool enabled)
    {
      foreach (Component light in this.Lights)
        light.gameObject.SetActive(enabled);
    }

    public List<Light> Lights { get; private set; } = new List<Light>();
  }
}
