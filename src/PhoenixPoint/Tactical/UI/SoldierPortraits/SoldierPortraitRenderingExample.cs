/*
 * On Start, renders the assigned soldier into a 256 by 256 texture and shows it in the RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.UI.SoldierPortraits {
  public class SoldierPortraitRenderingExample : MonoBehaviour {
    public RawImage RawImageUI;

    public GameObject SoldierToRender;

    public void Start() {
      var renderedSoldier = SoldierPortraitUtil.RenderSoldier(SoldierToRender, new Vector2Int(256, 256));
      RawImageUI.texture = renderedSoldier;
    }
  }
}
