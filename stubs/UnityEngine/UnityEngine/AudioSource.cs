// Stand-in of the Unity engine's AudioSource: keeps its settings; nothing is heard. A played clip counts as playing for its length by the clock, or until stopped when looping.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private readonly Dictionary<AudioSourceCurveType, AnimationCurve> _curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        private bool _playing;
        private bool _paused;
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

        public bool isPlaying => _playing && !_paused && (loop || clip == null || time < clip.length);

        public float time
        {
            get => _playing ? (Time.time - _startTime) * System.Math.Abs(pitch) : 0f;
            set => _startTime = Time.time - value;
        }

        public void Play()
        {
            _playing = true;
            _paused = false;
            _startTime = Time.time;
        }

        public void Play(ulong delay) => Play();

        public void PlayDelayed(float delay) => Play();

        public void PlayOneShot(AudioClip clip) { }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause() => _paused = true;

        public void UnPause() => _paused = false;

        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => _curves.TryGetValue(type, out AnimationCurve curve) ? curve : null;

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => _curves[type] = curve;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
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
