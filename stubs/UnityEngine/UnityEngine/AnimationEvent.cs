// Stand-in of the Unity engine's AnimationEvent: the function name, time and parameters of an event in a clip.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = string.Empty;
        public float time { get; set; }
        public string stringParameter { get; set; } = string.Empty;
        public Object objectReferenceParameter { get; set; }
        public AnimatorClipInfo animatorClipInfo { get; set; }
    }
}
