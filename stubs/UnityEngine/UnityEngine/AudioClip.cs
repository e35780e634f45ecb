// Stand-in of the Unity engine's AudioClip: a sound asset that keeps its length; it holds no samples.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }
}
