// Stand-in of the Unity engine's PhysicMaterial: a plain surface asset.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
    }
}
