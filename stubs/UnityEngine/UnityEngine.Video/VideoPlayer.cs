// Stand-in of the Unity engine's UnityEngine.Video VideoPlayer: keeps its settings; nothing is decoded or shown. Preparing a clip completes at once; a played clip counts as playing for its length by the clock, for ever when looping. Without frames of video, the loop point is never reached.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _startTime;

        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }

        public bool isPlaying => _playing && !_paused && (isLooping || clip == null || (Time.time - _startTime) * playbackSpeed < clip.length);

        /// <summary>Completes at once: prepared when a clip is set.</summary>
        public void Prepare()
        {
            isPrepared = clip != null;
            if (isPrepared) prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!_paused) _startTime = Time.time;
            _playing = true;
            _paused = false;
        }

        public void Pause() => _paused = true;

        public void Stop()
        {
            _playing = false;
            _paused = false;
            isPrepared = false;
        }
    }

    public enum VideoSource
    {
        VideoClip,
        Url
    }

    public enum VideoRenderMode
    {
        CameraFarPlane,
        CameraNearPlane,
        RenderTexture,
        MaterialOverride,
        APIOnly
    }

    public enum VideoAspectRatio
    {
        NoScaling,
        FitVertically,
        FitHorizontally,
        FitInside,
        FitOutside,
        Stretch
    }
}
