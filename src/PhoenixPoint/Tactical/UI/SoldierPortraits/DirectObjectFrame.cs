/*
 * Places a camera a fixed distance along the origin's forward axis and turns it toward the target
 * transform. It assigns frameSize directly as the camera's field of view.
 */
using Base.Rendering.ObjectRendering;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI.SoldierPortraits {
  public class DirectObjectFrame : CameraFrameLogic {
    private readonly float _cameraDistance;

    private readonly float _frameSize;

    private readonly Transform _targetTransform;

    public DirectObjectFrame(Transform targetTransform, float frameSize, float cameraDistance) {
      _targetTransform = targetTransform;
      _frameSize = frameSize;
      _cameraDistance = cameraDistance;
    }

    public override void FrameCamera(Camera camera, Transform origin) {
      camera.transform.position = origin.position + (origin.forward * _cameraDistance);
      camera.transform.LookAt(_targetTransform.position);
      camera.fieldOfView = _frameSize;
    }
  }
}
