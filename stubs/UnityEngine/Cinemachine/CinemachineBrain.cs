// Stand-in of the engine maker's Cinemachine CinemachineBrain: each frame it makes the enabled virtual camera of highest priority the active one, cuts the camera to its state (no blending) and reports the change.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    [RequireComponent(typeof(Camera))]
    public class CinemachineBrain : MonoBehaviour
    {
        public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();
        public BrainEvent m_CameraCutEvent = new BrainEvent();

        public event Action<CameraState> onPushStateToCamera;

        public ICinemachineCamera ActiveVirtualCamera { get; private set; }
        public CinemachineBlend ActiveBlend => null;
        public bool IsBlending => ActiveBlend != null;

        private void LateUpdate()
        {
            CinemachineVirtualCameraBase best = null;
            foreach (CinemachineVirtualCameraBase vcam in FindObjectsOfType<CinemachineVirtualCameraBase>())
            {
                // Ties keep whichever camera FindObjectsOfType returned first, whereas Cinemachine
                // picks the most recently enabled camera among those of equal priority.
                if (vcam.isActiveAndEnabled && vcam.transform.parent?.GetComponent<CinemachineClearShot>() == null && (best == null || vcam.Priority > best.Priority)) best = vcam;
            }
            if (!ReferenceEquals(best, ActiveVirtualCamera))
            {
                ICinemachineCamera previous = ActiveVirtualCamera;
                ActiveVirtualCamera = best;
                m_CameraActivatedEvent.Invoke(best, previous);
                m_CameraCutEvent.Invoke(this);
            }
            if (best == null) return;
            CameraState state = best.State;
            transform.position = state.FinalPosition;
            transform.rotation = state.FinalOrientation;
            Camera camera = GetComponent<Camera>();
            if (camera != null)
            {
                camera.fieldOfView = state.Lens.FieldOfView;
                camera.nearClipPlane = state.Lens.NearClipPlane;
                camera.farClipPlane = state.Lens.FarClipPlane;
            }
            onPushStateToCamera?.Invoke(state);
        }

        [Serializable]
        public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera>
        {
        }

        [Serializable]
        public class BrainEvent : UnityEvent<CinemachineBrain>
        {
        }
    }

    public class CinemachineBlend
    {
        public ICinemachineCamera CamA { get; set; }
        public float BlendWeight { get; set; }
    }
}
