// Stand-in of the Unity engine's AnimationClip: a clip asset of its length, looping and events, as its data gives them;
// an Animator raises the events as its state's time passes them; sampling poses nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
        public bool isLooping;
        public AnimationEvent[] events = new AnimationEvent[0];

        /// <summary>No curves exist: the object keeps its pose.</summary>
        public void SampleAnimation(GameObject go, float time) { }
    }
}
