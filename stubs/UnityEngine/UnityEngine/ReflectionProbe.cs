// Stand-in of the Unity engine's ReflectionProbe: keeps its settings; rendering a probe does nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public float intensity { get; set; } = 1f;

        public int RenderProbe() => 0;
    }
}
