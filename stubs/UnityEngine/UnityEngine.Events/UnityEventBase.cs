// Stand-in of the Unity engine's UnityEventBase: keeps the listeners added at run time and calls them in order.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added at run time are not serialized, so a copy made by Object.Instantiate starts without
        // them. They are kept outside the event's fields, where the copy does not reach.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> _listeners =
            new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        private List<Delegate> ListenerList => _listeners.GetValue(this, _ => new List<Delegate>());

        protected void AddDelegate(Delegate listener)
        {
            if (listener != null)
            {
                ListenerList.Add(listener);
            }
        }

        protected void RemoveDelegate(Delegate listener)
        {
            // Delegates compare equal when they call the same method on the same target.
            List<Delegate> listeners = ListenerList;
            int index = listeners.LastIndexOf(listener);
            if (index >= 0)
            {
                listeners.RemoveAt(index);
            }
        }

        // A copy, so that a listener may add or remove listeners while the event runs.
        protected Delegate[] Listeners => ListenerList.ToArray();

        public void RemoveAllListeners()
        {
            ListenerList.Clear();
        }
    }
}
