using UnityEngine;

namespace Base.Rendering.ObjectRendering
{
    /// <summary>
    /// How a render places its camera on the staged object: subclasses move and aim the camera,
    /// from origin when one is given.
    /// </summary>
    public abstract class CameraFrameLogic
    {
        public abstract void FrameCamera(Camera camera, Transform origin);
    }
}
