// Stand-in of the Unity engine's UI Toggle: keeps whether it is on, flips on a click, and calls its
// onValueChanged listeners whenever the value changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                onValueChanged.Invoke(_isOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }
    }
}
