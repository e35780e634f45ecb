/*
 * Plays a sound whenever the live particle count of its particle system rises between frames. It
 * uses an AudioSource found on the object, or one it adds and configures itself. Clips are taken
 * either from a reshuffled copy that plays every clip once per pass, or at random each time.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ParticleSpawnSoundPlayer : MonoBehaviour
{
    public ParticleSystem ParticleSystem;

    public AudioSource AudioSource;
    public AudioMixerGroup MixerGroup;
    [Range(0, 1)]
    public float Volume = 1;

    // if true, audio source will be assigned the clip (waiting for it to be over) and played via Play() method,
    // instead of being played via PlayOneShot()
    public bool WaitForClipToEnd = false;

    public bool DoNotRepeatClips = true;
    public AudioClip[] Clips;

    private int _particleCount;
    private int _currentClip = -1;
    private AudioClip[] _shuffledClips;

    public void Awake()
    {
        if (ParticleSystem == null)
            ParticleSystem = GetComponentInChildren<ParticleSystem>();

        if (ParticleSystem != null)
            _particleCount = ParticleSystem.particleCount;

        if (AudioSource == null) 
            AudioSource = GetComponentInChildren<AudioSource>();
        // The mixer group, volume and full 3D spatial blend are set only on a source created here,
        // not on one found on the object.
        if (AudioSource == null)
        {
            AudioSource = gameObject.AddComponent<AudioSource>();
            AudioSource.playOnAwake = false;
            AudioSource.outputAudioMixerGroup = MixerGroup;
            AudioSource.volume = Volume;
            AudioSource.spatialBlend = 1f;
        }
    }

    public void Update()
    {
        if (ParticleSystem == null)
            return;

        // Only the net change is seen: one sound per frame no matter how many particles spawned,
        // and no sound if deaths equal births in that frame.
        if (ParticleSystem.particleCount > _particleCount)
            PlaySound();

        _particleCount = ParticleSystem.particleCount;
    }

    private void PlaySound()
    {
        if (Clips.Length == 0)
            return;

        if (WaitForClipToEnd && AudioSource.isPlaying)
            return;

        if (DoNotRepeatClips)
        {
            if (_shuffledClips == null || _shuffledClips.Length != Clips.Length)
            {
                _shuffledClips = new AudioClip[Clips.Length];
                _currentClip = -1;
            }

            // With 3 clips, indices 0, 1 and 2 play, then index 3 triggers a reshuffle; the last
            // clip of one pass may be the first of the next.
            if (_currentClip == -1 || _currentClip >= Clips.Length)
            {
                _currentClip = 0;
                System.Array.Copy(Clips, _shuffledClips, Clips.Length);
                Base.UnityUtil.Shuffle(_shuffledClips);
            }

            PlayClip(_shuffledClips[_currentClip]);
            _currentClip++;
        }
        else
        {
            int randomClip = UnityEngine.Random.Range(0, Clips.Length);
            PlayClip(Clips[randomClip]);
        }
    }

    private void PlayClip(AudioClip clip)
    {
        if (WaitForClipToEnd)
        {
            AudioSource.clip = clip;
            AudioSource.Play();
        }
        else
        {
            AudioSource.PlayOneShot(clip);
        }
    }
}
