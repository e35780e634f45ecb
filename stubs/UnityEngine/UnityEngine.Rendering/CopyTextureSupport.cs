// Stand-in of the Unity engine's UnityEngine.Rendering.CopyTextureSupport: which texture copies the graphics device can do.
namespace UnityEngine.Rendering
{
    [System.Flags]
    public enum CopyTextureSupport
    {
        None = 0,
        Basic = 1,
        Copy3D = 2,
        DifferentTypes = 4,
        TextureToRT = 8,
        RTToTexture = 16
    }
}
