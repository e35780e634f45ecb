// Stand-in of the Unity engine's AnimationClip: a clip asset that keeps its length, looping and events; sampling poses nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        /// <summary>No curves exist: the object keeps its pose.</summary>
        public void SampleAnimation(GameObject go, float time) { }
    }
}
