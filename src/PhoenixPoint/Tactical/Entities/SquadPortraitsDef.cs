/*
 * Portrait configuration asset with two lists: head addon defs paired with ready-made sprites, and
 * camera settings for rendering portraits. The settings default to 164 by 240 pixels, a 40-degree
 * field of view and a distance of 0.5.
 */
using PhoenixPoint.Common.Entities.Addons;
using Base.Defs;
using UnityEngine;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities {
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "SquadPortraitsDef", menuName = "Defs/Characters/SquadPortraitsDef")]
  public class SquadPortraitsDef : BaseDef {
    public List<ManualPortrait> ManualPortraits;

    public List<RenderPortraitParams> RenderParamsList;

    [System.Serializable]
    public class ManualPortrait {
      public AddonDef HeadPart;

      public Sprite Portrait;
    }

    [System.Serializable]
    public class RenderPortraitParams {
      public float CameraHeight;

      public float CameraSide;

      public Vector2Int RenderedPortraitsResolution = new Vector2Int(164, 240);

      /// <summary>
      /// RenderSoldierNoCopy searches the soldier's children for this name and frames the soldier's
      /// root transform when no match is found.
      /// </summary>
      public string TargetBoneName = "Head";

      public float CameraFoV = 40f;

      public float CameraDistance = 0.5f;
    }
  }
}
