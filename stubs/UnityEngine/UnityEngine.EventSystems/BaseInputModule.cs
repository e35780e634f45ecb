// Stand-in of the Unity engine's BaseInputModule: turns input into UI events for its EventSystem.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        private EventSystem _eventSystem;

        /// <summary>
        /// Looked up lazily on first use, whereas Unity's module finds the EventSystem on its
        /// object when enabled and registers itself with it, which this stub never does.
        /// </summary>
        protected EventSystem eventSystem => _eventSystem != null ? _eventSystem : _eventSystem = GetComponent<EventSystem>();

        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult candidate in candidates)
            {
                if (candidate.gameObject != null)
                {
                    return candidate;
                }
            }
            return new RaycastResult();
        }

        // Sends exit events to the objects the pointer left and enter events to those it entered, from the
        // new target up to the first parent the two paths share.
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (GameObject hovered in currentPointerData.hovered.ToArray())
                {
                    ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerExitHandler);
                }
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null)
                {
                    currentPointerData.pointerEnter = null;
                    return;
                }
            }
            if (currentPointerData.pointerEnter == newEnterTarget)
            {
                return;
            }
            Transform common = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
            {
                for (Transform t = currentPointerData.pointerEnter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            }
            currentPointerData.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }

        private static Transform FindCommonRoot(GameObject first, GameObject second)
        {
            if (first == null || second == null)
            {
                return null;
            }
            for (Transform a = first.transform; a != null; a = a.parent)
            {
                for (Transform b = second.transform; b != null; b = b.parent)
                {
                    if (a == b)
                    {
                        return a;
                    }
                }
            }
            return null;
        }
    }
}
