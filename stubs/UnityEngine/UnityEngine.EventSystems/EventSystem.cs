// Stand-in of the Unity engine's EventSystem: keeps the selected UI object. No graphic is drawn, so a raycast hits
// nothing and no pointer is over any UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        private GameObject _currentSelected;

        // The first enabled EventSystem.
        public static EventSystem current => _systems.Count > 0 ? _systems[0] : null;

        public GameObject currentSelectedGameObject => _currentSelected;

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            _currentSelected = selected;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }
}
