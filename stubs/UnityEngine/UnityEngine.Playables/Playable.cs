// Stand-in of the Unity engine's UnityEngine.Playables Playable and PlayState: a node of a graph that keeps its play state and time.
namespace UnityEngine.Playables
{
    public struct Playable
    {
        private PlayableData _data;

        internal static Playable Create() => new Playable { _data = new PlayableData() };

        public void Play()
        {
            if (_data != null) _data.State = PlayState.Playing;
        }

        public void Pause()
        {
            if (_data != null) _data.State = PlayState.Paused;
        }

        public void SetTime(double value)
        {
            if (_data != null) _data.Time = value;
        }

        private sealed class PlayableData
        {
            public PlayState State = PlayState.Playing;
            public double Time;
        }
    }

    public enum PlayState
    {
        Paused,
        Playing
    }
}
