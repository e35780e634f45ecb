// Stand-in of the Unity engine's UI Button: a click through the API or the event system calls its onClick
// listeners while it is active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private readonly ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => _onClick;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            _onClick.Invoke();
        }
    }
}
