// Stand-in of the Unity engine's LODGroup: a component grouping levels of detail; no level is chosen by distance.
namespace UnityEngine
{
    public class LODGroup : Component
    {
    }
}
