// Stand-in of the Unity engine's UnityEngine.Rendering.ShadowCastingMode: how a renderer casts shadows.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
