// Stand-in of the Unity engine's Avatar: a plain rig asset.
namespace UnityEngine
{
    public class Avatar : Object
    {
        public bool isValid => true;
        public bool isHuman { get; set; }
    }
}
