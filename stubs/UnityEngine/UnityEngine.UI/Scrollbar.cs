// Stand-in of the Unity engine's UI Scrollbar: keeps its position between 0 and 1 and calls its onValueChanged
// listeners whenever the position changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable, IBeginDragHandler
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float _value;

        public RectTransform handleRect;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get => _value;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (_value == clamped)
                {
                    return;
                }
                _value = clamped;
                onValueChanged.Invoke(_value);
            }
        }

        // No pointer moves in the stand-in, so a drag has no start offset to record.
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }
    }
}
