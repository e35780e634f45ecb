// Stand-in of the engine maker's Cinemachine ICinemachineCamera: what the brain asks of a virtual camera.
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
        CameraState State { get; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
    }
}
