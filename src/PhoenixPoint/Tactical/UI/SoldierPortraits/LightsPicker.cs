/*
 * Keeps at most one light rig lit. PickLights switches every rig off, then switches on the one
 * returned by UnityUtil.GetRandomElement together with each child that has a Light.
 */
using System.Collections.Generic;
using Base;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI.SoldierPortraits {
  public class LightsPicker : MonoBehaviour {
    public Camera UsedCamera;

    public List<GameObject> LightSet;

    public void PickLights() {
      foreach (var x in LightSet) {
        x.SetActive(false);
      }

      var randomElement = UnityUtil.GetRandomElement(LightSet, null);
      randomElement.SetActive(true);
      // Passing true includes inactive children, which DisableAllControlledLights may have
      // switched off.
      foreach (var componentsInChild in randomElement.GetComponentsInChildren<Light>(true)) {
        componentsInChild.gameObject.SetActive(true);
      }
    }

    public void DisableAllControlledLights() {
      foreach (var lightObject in LightSet) {
        lightObject.SetActive(false);
        foreach (var childLight in lightObject.GetComponentsInChildren<Light>(true)) {
          childLight.gameObject.SetActive(false);
        }
      }
    }
  }
}
