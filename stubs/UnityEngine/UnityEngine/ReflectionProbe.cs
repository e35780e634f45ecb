// Stand-in of the Unity engine's ReflectionProbe: keeps its settings; rendering a probe does nothing and reports a finished render.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public float intensity { get; set; } = 1f;
        public int resolution { get; set; } = 128;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public Texture customBakedTexture { get; set; }
        public Texture texture => customBakedTexture;
        public Bounds bounds => new Bounds(transform.position + center, size);

        public int RenderProbe(RenderTexture targetTexture = null) => 0;

        public bool IsFinishedRendering(int renderId) => true;
    }
}
