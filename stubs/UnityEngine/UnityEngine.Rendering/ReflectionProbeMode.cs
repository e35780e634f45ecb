// Stand-in of the Unity engine's UnityEngine.Rendering.ReflectionProbeMode and ReflectionProbeRefreshMode: how a probe is made and refreshed.
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeMode
    {
        Baked,
        Realtime,
        Custom
    }

    public enum ReflectionProbeRefreshMode
    {
        OnAwake,
        EveryFrame,
        ViaScripting
    }
}
