// Stand-in of the Unity engine's UnityEngine.Playables PlayableGraph: a graph that keeps its root playables; nothing is evaluated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        private List<Playable> _roots;

        public static PlayableGraph Create() => new PlayableGraph { _roots = new List<Playable>() };

        /// <summary>A root playable; an invalid one where the graph has none at that index.</summary>
        public Playable GetRootPlayable(int index) => _roots != null && index >= 0 && index < _roots.Count ? _roots[index] : default;

        public void Play() => _roots?.ForEach(root => root.Play());

        public void Destroy() => _roots?.Clear();

        internal void AddRoot(Playable playable) => _roots?.Add(playable);
    }
}
