// Stand-in of the Unity engine's UnityEngine.Playables PlayableGraph: a graph that keeps its root playables and whether it plays; nothing is evaluated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        private GraphData _data;

        public static PlayableGraph Create() => Create(null);

        public static PlayableGraph Create(string name) => new PlayableGraph { _data = new GraphData { Name = name } };

        public bool IsValid() => _data != null && !_data.Destroyed;

        public bool IsPlaying() => IsValid() && _data.Playing;

        public int GetRootPlayableCount() => IsValid() ? _data.Roots.Count : 0;

        /// <summary>A root playable; an invalid one where the graph has none at that index.</summary>
        public Playable GetRootPlayable(int index) => IsValid() && index >= 0 && index < _data.Roots.Count ? _data.Roots[index] : Playable.Null;

        public string GetEditorName() => _data?.Name;

        public void Play()
        {
            if (!IsValid()) return;
            _data.Playing = true;
            foreach (Playable root in _data.Roots) root.Play();
        }

        public void Stop()
        {
            if (IsValid()) _data.Playing = false;
        }

        public void Evaluate(float deltaTime = 0f) { }

        public void Destroy()
        {
            if (_data == null) return;
            _data.Destroyed = true;
            _data.Roots.Clear();
        }

        internal void AddRoot(Playable playable)
        {
            if (IsValid()) _data.Roots.Add(playable);
        }

        private sealed class GraphData
        {
            public string Name;
            public bool Playing;
            public bool Destroyed;
            public readonly List<Playable> Roots = new List<Playable>();
        }
    }
}
