// Stand-in of the Unity engine's UnityEngine.Playables Playable and PlayState: a node of a graph that keeps its play state, time and speed.
namespace UnityEngine.Playables
{
    public struct Playable
    {
        private PlayableData _data;

        public static Playable Null => default;

        internal static Playable Create() => new Playable { _data = new PlayableData() };

        public bool IsValid() => _data != null;

        public PlayState GetPlayState() => _data?.State ?? PlayState.Paused;

        public void Play()
        {
            if (_data != null) _data.State = PlayState.Playing;
        }

        public void Pause()
        {
            if (_data != null) _data.State = PlayState.Paused;
        }

        public double GetTime() => _data?.Time ?? 0d;

        public void SetTime(double value)
        {
            if (_data != null) _data.Time = value;
        }

        public double GetSpeed() => _data?.Speed ?? 1d;

        public void SetSpeed(double value)
        {
            if (_data != null) _data.Speed = value;
        }

        public double GetDuration() => _data?.Duration ?? double.MaxValue;

        public void SetDuration(double value)
        {
            if (_data != null) _data.Duration = value;
        }

        private sealed class PlayableData
        {
            public PlayState State = PlayState.Playing;
            public double Time;
            public double Speed = 1d;
            public double Duration = double.MaxValue;
        }
    }

    public enum PlayState
    {
        Paused,
        Playing
    }
}
