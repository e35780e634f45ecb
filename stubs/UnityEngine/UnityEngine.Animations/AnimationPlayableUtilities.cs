// Stand-in of the Unity engine's UnityEngine.Animations playables (AnimationPlayableUtilities, AnimatorControllerPlayable): a clip played through a graph makes the Animator play that clip's state; nothing is evaluated.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public static class AnimationPlayableUtilities
    {
        /// <summary>Builds a playing graph whose one root stands for the clip.</summary>
        public static void PlayClip(Animator animator, AnimationClip clip, out PlayableGraph graph)
        {
            graph = PlayableGraph.Create();
            Playable playable = Playable.Create();
            if (clip != null) playable.SetDuration(clip.length);
            graph.AddRoot(playable);
            graph.Play();
            if (animator != null && clip != null) animator.Play(clip.name, 0, 0f);
        }
    }

    public struct AnimatorControllerPlayable
    {
        public static AnimatorControllerPlayable Null => default;
    }
}
