// Stand-in of the engine maker's Cinemachine CinemachineVirtualCameraBase: a virtual camera with a priority and targets; the brain makes the highest-priority live one drive the camera.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        [SerializeField]
        private int m_Priority = 10;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public string Name => name;
        public virtual Transform LookAt { get; set; }
        public virtual Transform Follow { get; set; }
        public abstract CameraState State { get; }
        public GameObject VirtualCameraGameObject => this != null ? gameObject : null;
        public bool IsValid => this != null;
        public bool PreviousStateIsValid { get; set; }

        public virtual void OnTargetObjectWarped(Transform target, Vector3 positionDelta) { }
    }
}
