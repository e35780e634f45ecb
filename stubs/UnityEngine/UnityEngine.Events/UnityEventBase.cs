// Stand-in of the Unity engine's UnityEventBase: keeps the listeners added at run time and calls them in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate listener)
        {
            if (listener != null)
            {
                _listeners.Add(listener);
            }
        }

        protected void RemoveDelegate(Delegate listener)
        {
            // Delegates compare equal when they call the same method on the same target.
            int index = _listeners.LastIndexOf(listener);
            if (index >= 0)
            {
                _listeners.RemoveAt(index);
            }
        }

        // A copy, so that a listener may add or remove listeners while the event runs.
        protected Delegate[] Listeners => _listeners.ToArray();

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }
    }
}
