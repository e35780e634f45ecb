// Stand-in of the Unity engine's UnityEventBase: keeps the listeners added at run time and calls them in order,
// after the persistent calls that the data gives (a target object and the name of a public method on it or on
// one of its components, called with the event's arguments).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        [Serializable]
        public class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
        }

        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(params object[] args)
        {
            Type[] types = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();
            foreach (PersistentCall call in m_PersistentCalls)
            {
                IEnumerable<object> targets = call.m_Target is GameObject go ? go.GetComponents<Component>() : new object[] { call.m_Target };
                foreach (object target in targets.Where(t => t != null))
                {
                    MethodInfo method = target.GetType().GetMethod(call.m_MethodName, BindingFlags.Public | BindingFlags.Instance, null, types, null);
                    if (method != null)
                    {
                        method.Invoke(target, args);
                        break;
                    }
                }
            }
        }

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
