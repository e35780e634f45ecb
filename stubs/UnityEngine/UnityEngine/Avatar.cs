// Stand-in of the Unity engine's Avatar: a plain rig asset.
namespace UnityEngine
{
    public class Avatar : Object
    {
    }
}
