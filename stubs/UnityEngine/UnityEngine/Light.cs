// Stand-in of the Unity engine's Light: keeps its settings; nothing is lit.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public int cullingMask { get; set; } = -1;
        public float bounceIntensity { get; set; } = 1f;
        public LightRenderMode renderMode { get; set; }
        public Texture cookie { get; set; }
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Area
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public enum LightRenderMode
    {
        Auto,
        ForcePixel,
        ForceVertex
    }
}
