using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.Eventus
{
    /// <summary>
    /// Plays events: each handler data block of an event def whose filters pass goes to the
    /// handlers registered for the block's type.
    /// </summary>
    public class EventusManager : MonoBehaviour
    {
        public delegate void EventusHandler(BaseEventData eventData, BaseEventContext context);

        private readonly Dictionary<Type, EventusHandler> _handlers = new Dictionary<Type, EventusHandler>();

        public void RegisterHandler(Type eventDataType, EventusHandler handler)
        {
            _handlers.TryGetValue(eventDataType, out EventusHandler existing);
            _handlers[eventDataType] = existing + handler;
        }

        public void UnregisterHandler(Type eventDataType, EventusHandler handler)
        {
            if (_handlers.TryGetValue(eventDataType, out EventusHandler existing)) {
                _handlers[eventDataType] = existing - handler;
            }
        }

        /// <summary>
        /// Plays every event def raised under the name. The sender, when given, makes the context
        /// for the defs in place of none.
        /// </summary>
        public void RaiseEvent(string eventName, BaseEventContext context, UnityEngine.Object sender = null)
        {
            DefRepository repository = GameUtl.GameComponent<DefRepository>();
            if (repository == null) {
                return;
            }
            if (context == null && sender != null) {
                context = new SimpleWorldEventContext(sender, SenderTransform(sender));
            }
            foreach (BaseEventDef eventDef in repository.GetAllDefs<BaseEventDef>().Where(d => d.HasName(eventName)).ToList()) {
                PlayEventDirect(eventDef, context);
            }
        }

        public void PlayEventDirect(BaseEventDef eventDef, BaseEventContext context)
        {
            if (eventDef == null || !eventDef.ShouldPlay(context)) {
                return;
            }
            foreach (BaseEventData eventData in eventDef.EventDataHandlers) {
                if (eventData == null) {
                    continue;
                }
                eventData.EventDef = eventDef;
                if (_handlers.TryGetValue(eventData.GetType(), out EventusHandler handler) && handler != null) {
                    handler(eventData, context);
                }
            }
        }

        /// <summary>
        /// Plays the event with the object as sender, at the object's transform.
        /// </summary>
        public void PlayEventDirect(BaseEventDef eventDef, UnityEngine.Object sender)
        {
            PlayEventDirect(eventDef, new SimpleWorldEventContext(sender, SenderTransform(sender)));
        }

        private static Transform SenderTransform(UnityEngine.Object sender)
        {
            if (sender is Component component) {
                return component.transform;
            }
            return (sender as GameObject)?.transform;
        }
    }
}
