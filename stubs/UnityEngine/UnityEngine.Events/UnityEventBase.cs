// Stand-in of the Unity engine's UnityEventBase: keeps the listeners added at run time and calls them in order,
// after the listeners that the data sets, as the engine's editor sets them (m_PersistentCalls).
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

        /// <summary>
        /// A listener that the data sets: a public method, by its name, of the target (a component, or the
        /// first component of a game object that has it); it takes the event's arguments, or none, or the
        /// object argument that the editor sets (m_Arguments), a game object given to a component parameter
        /// as its component of that type.
        /// </summary>
        [Serializable]
        public class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
            public ArgumentCache m_Arguments;
        }

        [Serializable]
        public class ArgumentCache
        {
            public Object m_ObjectArgument;
        }

        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        private List<Delegate> ListenerList => _listeners.GetValue(this, _ => new List<Delegate>());

        protected void InvokePersistentCalls(params object[] args)
        {
            object[] eventArgs = args;
            foreach (PersistentCall call in m_PersistentCalls)
            {
                args = call.m_Arguments?.m_ObjectArgument != null ? new object[] { call.m_Arguments.m_ObjectArgument } : eventArgs;
                Object[] targets = call.m_Target is GameObject go ? go.GetComponents<Component>() : new[] { call.m_Target };
                foreach (Object target in targets.Where(t => t != null))
                {
                    MethodInfo method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.Name == call.m_MethodName && (m.GetParameters().Length == args.Length || m.GetParameters().Length == 0));
                    if (method != null)
                    {
                        Type parameter = method.GetParameters().FirstOrDefault()?.ParameterType;
                        if (args.Length == 1 && args[0] is GameObject argument && typeof(Component).IsAssignableFrom(parameter))
                        {
                            args = new object[] { argument.GetComponent(parameter) };
                        }
                        method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
                        break;
                    }
                }
            }
        }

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
