// Stand-in of the Unity engine's UnityEngine.Video VideoPlayer: keeps its settings; nothing is decoded or shown. Preparing a clip completes at once; a played clip counts as playing for its length by the clock, unless it loops.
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
        public event EventHandler started;

        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }
        public bool isPaused => _paused;
        public Texture texture => targetTexture;
        public double length => clip != null ? clip.length : 0d;

        public double time
        {
            get => _playing ? (Time.time - _startTime) * playbackSpeed : 0d;
            set => _startTime = Time.time - (float)(value / (playbackSpeed != 0f ? playbackSpeed : 1f));
        }

        public bool isPlaying => _playing && !_paused && (isLooping || time < length);

        /// <summary>Completes at once: prepared when a clip or url is set.</summary>
        public void Prepare()
        {
            isPrepared = clip != null || !string.IsNullOrEmpty(url);
            if (isPrepared) prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            if (!_playing || !_paused) _startTime = Time.time;
            _playing = true;
            _paused = false;
            started?.Invoke(this);
        }

        public void Pause() => _paused = true;

        public void Stop()
        {
            _playing = false;
            _paused = false;
            isPrepared = false;
        }

        /// <summary>Raises loopPointReached once a played clip has run its length; whatever plays the engine's part calls it.</summary>
        public void CheckLoopPoint()
        {
            if (_playing && !_paused && length > 0d && time >= length)
            {
                if (isLooping) _startTime = Time.time;
                else _playing = false;
                loopPointReached?.Invoke(this);
            }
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

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly
    }
}
