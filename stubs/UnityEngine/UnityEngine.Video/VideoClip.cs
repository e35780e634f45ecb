// Stand-in of the Unity engine's UnityEngine.Video VideoClip: a plain video asset that keeps its size and length.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public uint width { get; set; }
        public uint height { get; set; }
        public double length { get; set; }
    }
}
