// Stand-in of the Unity engine's AnimationClip: a clip asset that keeps its length, looping and events; sampling poses nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Motion
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public bool isLooping { get; set; }
        public bool empty => _events.Count == 0 && length <= 0f;
        public Bounds localBounds { get; set; }

        public AnimationEvent[] events
        {
            get => _events.ToArray();
            set
            {
                _events.Clear();
                if (value != null) _events.AddRange(value);
                _events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            _events.Add(evt);
            _events.Sort((a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>No curves exist: the object keeps its pose.</summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class Motion : Object
    {
    }
}
