// Stand-in of the Unity engine's UnityEngine.Playables PlayableDirector: keeps its asset and settings; a played asset counts as playing for its duration by the clock (held or looped ones until stopped); nothing is evaluated.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _startTime;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        public double initialTime { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0d;

        public double time
        {
            get => _playing ? initialTime + (Time.time - _startTime) : initialTime;
            set
            {
                initialTime = value;
                _startTime = Time.time;
            }
        }

        public PlayState state => _playing && !_paused && (extrapolationMode != DirectorWrapMode.None || time < duration) ? PlayState.Playing : PlayState.Paused;

        public void Play()
        {
            if (!_paused) _startTime = Time.time;
            _playing = true;
            _paused = false;
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            _paused = false;
            Play();
        }

        public void Pause() => _paused = true;

        public void Resume() => _paused = false;

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Evaluate() { }

        public void RebuildGraph() { }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0d;
    }

    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None
    }

    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual
    }
}
