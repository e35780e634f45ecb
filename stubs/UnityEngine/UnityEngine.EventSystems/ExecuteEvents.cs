// Stand-in of the Unity engine's ExecuteEvents: calls a UI event on the components of an object that handle it.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } =
            (handler, data) => handler.OnPointerEnter((PointerEventData)data);

        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } =
            (handler, data) => handler.OnPointerExit((PointerEventData)data);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (handler, data) => handler.OnPointerDown((PointerEventData)data);

        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (handler, data) => handler.OnPointerUp((PointerEventData)data);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (handler, data) => handler.OnPointerClick((PointerEventData)data);

        // Runs the event on every enabled handler on the object; true when one handled it. A handler's
        // exception is logged and the others still run, as in the engine.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            List<T> handlers = GetHandlers<T>(target);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        // Runs the event on the first object, from the root up through its parents, that handles it; returns it.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction)
            where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null)
            {
                Execute(handler, eventData, callbackFunction);
            }
            return handler;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (GetHandlers<T>(t.gameObject).Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static List<T> GetHandlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var handlers = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return handlers;
            }
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }
    }
}
