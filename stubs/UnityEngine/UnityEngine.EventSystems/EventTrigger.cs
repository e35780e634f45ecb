// Stand-in of the Unity engine's EventTrigger: passes each UI event it receives to the callbacks of its entries
// for that event.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerClick,
        BeginDrag,
        Drag,
        Scroll
    }

    /// <summary>
    /// Unlike Unity's, this trigger gets no pointer-up, end-drag, drop, select, submit or cancel
    /// events.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IScrollHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;

            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> _triggers;

        public List<Entry> triggers
        {
            get => _triggers ?? (_triggers = new List<Entry>());
            set => _triggers = value;
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id)
                {
                    entry.callback?.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);

        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);

        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);

        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);

        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
    }
}
