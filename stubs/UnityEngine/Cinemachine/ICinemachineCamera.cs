// Stand-in of the engine maker's Cinemachine ICinemachineCamera: what the brain asks of a virtual camera.
namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        CameraState State { get; }
    }
}
