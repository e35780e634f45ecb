// Stand-in of the Unity engine's PointerInputModule: an input module that tracks where the pointers are.
namespace UnityEngine.EventSystems
{
    public abstract class PointerInputModule : BaseInputModule
    {
        // Moves the hover to the object under the pointer's current raycast.
        protected virtual void ProcessMove(PointerEventData pointerEvent)
        {
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
        }
    }
}
