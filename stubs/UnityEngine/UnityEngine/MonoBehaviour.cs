// Stand-in of the Unity engine's MonoBehaviour: the script component. Its messages (Awake, OnEnable,
// Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy...) are found by name and called by
// the object model and by EngineLoop; coroutines and Invoke run on EngineLoop's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new Dictionary<(Type, string), MethodInfo>();

        internal bool awoken;
        internal bool enableSent;
        internal bool started;
        internal readonly long creationOrder = EngineLoop.NextCreationOrder();

        public MonoBehaviour()
        {
            if (gameObject != null)
            {
                EngineLoop.Register(this);
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string name)
        {
            lock (MessageCache)
            {
                if (!MessageCache.TryGetValue((type, name), out MethodInfo method))
                {
                    for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (method != null)
                        {
                            break;
                        }
                    }
                    MessageCache[(type, name)] = method;
                }
                return method;
            }
        }

        /// <summary>Calls a parameterless message if the script has it; an exception is logged, as the engine does.</summary>
        internal bool SendLifecycleMessage(string name)
        {
            MethodInfo method = FindMessage(GetType(), name);
            if (method == null)
            {
                return false;
            }
            try
            {
                object result = method.Invoke(this, null);
                // Any message sent here that returns an IEnumerator is run as a coroutine, Awake
                // and OnEnable included; Unity runs Start that way but not Awake or OnEnable.
                if (result is IEnumerator routine && gameObject.activeInHierarchy)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
            }
            return true;
        }

        internal void RunAwake()
        {
            if (awoken)
            {
                return;
            }
            awoken = true;
            SendLifecycleMessage("Awake");
        }

        internal void RunEnable()
        {
            if (enableSent || !enabled || destroyed)
            {
                return;
            }
            enableSent = true;
            SendLifecycleMessage("OnEnable");
        }

        internal void RunDisable()
        {
            if (!enableSent)
            {
                return;
            }
            enableSent = false;
            SendLifecycleMessage("OnDisable");
        }

        internal void RunStart()
        {
            if (started)
            {
                return;
            }
            started = true;
            SendLifecycleMessage("Start");
        }

        internal override void OnEnabledChanged()
        {
            if (!awoken || gameObject == null || gameObject.dormant || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (enabled)
            {
                RunEnable();
            }
            else
            {
                RunDisable();
            }
        }

        internal override void OnRemoved(bool wasActive)
        {
            if (wasActive)
            {
                RunDisable();
            }
            if (awoken)
            {
                SendLifecycleMessage("OnDestroy");
            }
            StopAllCoroutines();
            CancelInvoke();
            EngineLoop.Unregister(this);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        /// <summary>Starts the IEnumerator method of this behaviour that has the given name and no parameters.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            System.Reflection.MethodInfo method = GetType().GetMethod(methodName,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!", this);
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.routine == routine);

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

        // ---- Invoke ----

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
