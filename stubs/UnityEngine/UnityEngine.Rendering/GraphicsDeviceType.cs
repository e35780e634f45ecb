// Stand-in of the Unity engine's UnityEngine.Rendering.GraphicsDeviceType: the graphics API in use (the stand-in reports Null: no device).
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        OpenGLES2,
        Direct3D11,
        Null,
        PlayStation4,
        XboxOne,
        Metal,
        OpenGLCore,
        Direct3D12,
        OpenGLES3,
        Vulkan,
        Switch,
        XboxOneD3D12
    }
}
