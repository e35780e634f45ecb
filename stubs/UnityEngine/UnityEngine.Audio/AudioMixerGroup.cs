// Stand-in of the Unity engine's UnityEngine.Audio AudioMixerGroup and AudioMixer: plain mixer assets; an exposed parameter keeps the value set.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);

        public bool ClearFloat(string name) => _values.Remove(name);
    }
}
