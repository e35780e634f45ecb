// Stand-in of the Unity engine's AudioListener: the ears of the scene; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}
