// Stand-in of the Unity engine's UnityEngine.Playables PlayableDirector: keeps its asset; a played asset counts as playing for its duration by the clock; nothing is evaluated.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private bool _playing;
        private float _startTime;

        public PlayableAsset playableAsset { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0d;
        public PlayState state => _playing && Time.time - _startTime < duration ? PlayState.Playing : PlayState.Paused;

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop() => _playing = false;
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0d;
    }
}
