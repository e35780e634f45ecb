// Stand-in of the Unity engine's LODGroup and LOD: keeps its levels of detail; no level is chosen by distance, the first stays shown.
namespace UnityEngine
{
    public class LODGroup : Component
    {
        private LOD[] _lods = new LOD[0];

        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount => _lods.Length;
        public bool animateCrossFading { get; set; }

        public LOD[] GetLODs() => (LOD[])_lods.Clone();

        public void SetLODs(LOD[] lods) => _lods = lods != null ? (LOD[])lods.Clone() : new LOD[0];

        public void RecalculateBounds() { }

        public void ForceLOD(int index) { }
    }

    public struct LOD
    {
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }

        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
    }
}
