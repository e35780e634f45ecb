// Stand-in of the Unity engine's UnityEngine.Audio AudioMixerGroup: a plain mixer group asset.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
