// Stand-in of the engine maker's navigation components (UnityEngine.AI NavMeshSurface): a surface to bake a navigation mesh on; none is baked.
namespace UnityEngine.AI
{
    public class NavMeshSurface : Behaviour
    {
    }
}
