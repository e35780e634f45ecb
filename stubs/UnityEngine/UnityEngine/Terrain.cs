// Stand-in of the Unity engine's Terrain and TerrainData: a terrain that keeps its data asset and the data's local bounds; nothing is drawn.
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }

    public sealed class TerrainData : Object
    {
        public Bounds bounds { get; set; }
    }
}
