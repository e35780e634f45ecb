/*
 * Positions a portrait camera from a reference frame using distance along forward, height along up
 * and a side amount. It then aims at the target bone and sets the field of view, a culling mask
 * that renders only the Characters layer, and a 2.5 far clip plane.
 */
using Base.Rendering.ObjectRendering;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI.SoldierPortraits {
  public class SoldierFrame : CameraFrameLogic {
    private float _cameraDistance;

    private float _cameraHeight;

    private float _cameraSide;

    private float _frameSize;

    private Transform _targetBone;

    public SoldierFrame(Transform targetBone, float frameSize, float cameraDistance, float cameraHeight,
      float cameraSide = 0f) {
      _targetBone = targetBone;
      _frameSize = frameSize;
      _cameraDistance = cameraDistance;
      _cameraHeight = cameraHeight;
      _cameraSide = cameraSide;
    }

    public override void FrameCamera(Camera camera, Transform origin) {
      // With an origin, the origin supplies the base point, forward and up, but the side offset
      // still follows the bone's right axis. Without one, the bone supplies everything.
      if (origin != null) {
        camera.transform.position = origin.position +
                                    (origin.forward * _cameraDistance) + (origin.up * _cameraHeight) +
                                    (_targetBone.right * _cameraSide);
      } else {
        camera.transform.position = _targetBone.position + (_targetBone.forward * _cameraDistance) +
                                    (_targetBone.up * _cameraHeight) + (_targetBone.right * _cameraSide);
      }

      camera.transform.LookAt(_targetBone.position);
      camera.fieldOfView = _frameSize;
      // Shifting 1 by the layer index builds a single-layer mask; for example, layer 9 gives 512.
      camera.cullingMask = 1 << LayerMask.NameToLayer("Characters");
      camera.farClipPlane = 2.5f;
    }
  }
}
