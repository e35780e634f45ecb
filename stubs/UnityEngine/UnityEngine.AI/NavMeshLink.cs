// Stand-in of the engine maker's navigation components (UnityEngine.AI NavMeshLink): a link between two points of a navigation mesh; nothing navigates it.
namespace UnityEngine.AI
{
    public class NavMeshLink : Behaviour
    {
    }
}
