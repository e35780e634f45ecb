// Stand-in of the engine maker's Cinemachine CinemachineVirtualCameraBase: a virtual camera with a priority and a look-at target; the brain makes the live one of highest priority drive the camera.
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

        public Transform LookAt { get; set; }
        public abstract CameraState State { get; }
    }
}
