// Stand-in of the Unity engine's UnityEngine.Playables AnimationPlayableUtilities: a clip played through a graph makes the Animator play that clip's state; nothing is evaluated.
namespace UnityEngine.Playables
{
    public static class AnimationPlayableUtilities
    {
        /// <summary>Builds a playing graph whose one root stands for the clip.</summary>
        public static void PlayClip(Animator animator, AnimationClip clip, out PlayableGraph graph)
        {
            graph = PlayableGraph.Create();
            graph.AddRoot(Playable.Create());
            graph.Play();
            if (animator != null && clip != null) animator.Play(clip.name, 0, 0f);
        }
    }
}
