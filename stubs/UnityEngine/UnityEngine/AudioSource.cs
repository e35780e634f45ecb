// Stand-in of the Unity engine's AudioSource: keeps its settings; nothing is heard. A played clip counts as playing for its length by the clock, for ever when looping.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private readonly AnimationCurve[] _curves = new AnimationCurve[4];
        private bool _playing;
        private float _startTime;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public bool isPlaying => _playing && (loop || clip == null || Time.time - _startTime < clip.length / System.Math.Max(System.Math.Abs(pitch), 0.01f));

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        /// <summary>
        /// This stub does nothing and leaves isPlaying as it was; Unity plays the clip once over
        /// what is already sounding.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }

        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => _curves[(int)type];

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => _curves[(int)type] = curve;
    }

    public enum AudioSourceCurveType
    {
        CustomRolloff,
        SpatialBlend,
        ReverbZoneMix,
        Spread
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public enum AudioVelocityUpdateMode
    {
        Auto,
        Fixed,
        Dynamic
    }
}
