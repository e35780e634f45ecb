/*
 * Renders a soldier into a new RGBA32 texture with mipmaps in one of two ways. RenderSoldier
 * stages the object through an ObjectRenderer and frames it with fixed values. RenderSoldierNoCopy
 * renders the object itself: it moves the object to the environment's origin, frames the
 * configured bone, writes the result and restores the original pose. The using declarations
 * dispose the rendering helpers when each method returns, after the texture has been written.
 */
using Base;
using Base.Rendering.ObjectRendering;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI.SoldierPortraits {
  public static class SoldierPortraitUtil {
    public static Texture2D RenderSoldier(GameObject soldierToRender, Vector2Int dimensions) {
      var texture2D = new Texture2D(dimensions.x, dimensions.y, TextureFormat.RGBA32, true);
      using var renderingEnvironment = new RenderingEnvironment(new Vector2Int(dimensions.x, dimensions.y),
        RenderingEnvironmentOption.NoBackground, default, null);
      using var objectRenderer = new ObjectRenderer(renderingEnvironment, null);
      // The fixed framing is field of view 5, distance 5 and height 2, with no side offset.
      var cameraFrameLogic = new SoldierFrame(objectRenderer.StageObject(soldierToRender).transform, 5f, 5f,
        2f);
      objectRenderer.Render(cameraFrameLogic);
      renderingEnvironment.WriteResultsToTexture(texture2D);
      return texture2D;
    }

    public static Texture2D RenderSoldierNoCopy(GameObject soldierToRender,
      SquadPortraitsDef.RenderPortraitParams renderParams, Camera usedCamera) {
      var result = new Texture2D(renderParams.RenderedPortraitsResolution.x,
        renderParams.RenderedPortraitsResolution.y, TextureFormat.RGBA32, true);
      using var renderingEnvironment = new RenderingEnvironment(renderParams.RenderedPortraitsResolution,
        RenderingEnvironmentOption.NoBackground, default, usedCamera);
      // If the configured bone is missing, the framing falls back to the soldier's root transform.
      var targetBone = UnityUtil.FindTransformInChildren(soldierToRender.transform, renderParams.TargetBoneName);
      if (targetBone == null) {
        targetBone = soldierToRender.transform;
      }

      // The pose is saved because the caller's object itself is moved to the origin for the
      // render.
      var soldierTransform = soldierToRender.transform;
      var position = soldierTransform.position;
      var rotation = soldierTransform.rotation;
      soldierTransform.position = renderingEnvironment.OriginPosition;
      soldierTransform.rotation = renderingEnvironment.OriginRotation;
      var cameraFrameLogic = new SoldierFrame(targetBone, renderParams.CameraFoV, renderParams.CameraDistance,
        renderParams.CameraHeight, renderParams.CameraSide);
      renderingEnvironment.Render(cameraFrameLogic, false);
      renderingEnvironment.WriteResultsToTexture(result);
      // The saved position and rotation are put back so the soldier returns to where it was before
      // rendering.
      soldierTransform.position = position;
      soldierTransform.rotation = rotation;
      return result;
    }
  }
}
