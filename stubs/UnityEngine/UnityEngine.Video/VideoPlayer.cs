// Stand-in of the Unity engine's UnityEngine.Video VideoPlayer: keeps its settings; nothing is decoded or shown. Preparing a clip completes at once.
// A played clip's time runs with the game's frames (EngineLoop, after the animators), by its playback speed, while the player is active and enabled;
// at the clip's length the loop point is reached: loopPointReached is raised, and a looping clip starts again, any other stops.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        private static readonly List<VideoPlayer> Playing = new List<VideoPlayer>();

        private bool _playing;
        private bool _paused;
        private double _time;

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

        public bool isPlaying => _playing && !_paused;

        /// <summary>Completes at once: prepared when a clip is set.</summary>
        public void Prepare()
        {
            isPrepared = clip != null;
            if (isPrepared) prepareCompleted?.Invoke(this);
        }

        /// <summary>Plays on from where a pause left the clip, else from its start.</summary>
        public void Play()
        {
            if (!_paused && !_playing) _time = 0;
            _playing = true;
            _paused = false;
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        public void Pause() => _paused = true;

        public void Stop()
        {
            _playing = false;
            _paused = false;
            isPrepared = false;
            Playing.Remove(this);
        }

        /// <summary>Runs the time of every clip that plays by the frame's time; called once a frame.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            foreach (VideoPlayer player in Playing.ToArray())
            {
                if (player == null)
                {
                    Playing.Remove(player);
                }
                else if (player.isPlaying && player.isActiveAndEnabled && player.clip != null)
                {
                    player.Advance(deltaTime * player.playbackSpeed);
                }
            }
        }

        private void Advance(double deltaTime)
        {
            _time += deltaTime;
            if (_time < clip.length)
            {
                return;
            }
            if (isLooping)
            {
                _time = clip.length > 0 ? _time % clip.length : 0;
            }
            else
            {
                _playing = false;
                Playing.Remove(this);
            }
            loopPointReached?.Invoke(this);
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
