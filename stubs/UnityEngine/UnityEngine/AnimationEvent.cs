// Stand-in of the Unity engine's AnimationEvent: the function name, time and parameters of an event in a clip; an Animator
// sends it to its object's scripts as its state's time passes it.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = string.Empty;
        public float time { get; set; }
        public string stringParameter { get; set; } = string.Empty;
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public AnimatorClipInfo animatorClipInfo { get; set; }
    }
}
