// Stand-in of the Unity engine's AudioClip: a sound asset that keeps its length and format; it holds no samples.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public bool loadInBackground => false;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f
            };
        }

        public bool LoadAudioData() => true;
    }
}
