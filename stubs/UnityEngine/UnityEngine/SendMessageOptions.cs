// Stand-in of the Unity engine's SendMessageOptions: whether SendMessage logs an error when no script receives the message.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }
}
