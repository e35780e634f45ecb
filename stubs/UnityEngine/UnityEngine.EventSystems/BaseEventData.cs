// Stand-in of the Unity engine's BaseEventData: the data handed to UI event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            _eventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get => _eventSystem != null ? _eventSystem.currentSelectedGameObject : null;
            set
            {
                if (_eventSystem != null)
                {
                    _eventSystem.SetSelectedGameObject(value);
                }
            }
        }
    }
}
