// Stand-in of the Unity engine's ScriptableObject: a data object outside any scene. CreateInstance
// and Instantiate send it Awake and OnEnable; Destroy sends OnDisable and OnDestroy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        private static readonly List<WeakReference<ScriptableObject>> Instances = new List<WeakReference<ScriptableObject>>();

        /// <summary>
        /// Unity logs a warning when a ScriptableObject is made with new instead of CreateInstance;
        /// this constructor logs nothing and sends no message.
        /// </summary>
        public ScriptableObject()
        {
            lock (Instances)
            {
                Instances.Add(new WeakReference<ScriptableObject>(this));
            }
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = Construct(type);
            instance.RunCreationMessages();
            return instance;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == className && typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        return CreateInstance(type);
                    }
                }
            }
            Debug.LogError($"Instance of {className} couldn't be created because there is no script with that name.");
            return null;
        }

        internal static ScriptableObject Construct(Type type)
        {
            if (type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError($"Instance of {type} couldn't be created because it is not a concrete ScriptableObject.");
                return null;
            }
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        internal void RunCreationMessages()
        {
            SendMessageByName("Awake");
            SendMessageByName("OnEnable");
        }

        private void SendMessageByName(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, this);
                    }
                    return;
                }
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            SendMessageByName("OnDisable");
            SendMessageByName("OnDestroy");
            base.DestroyNow();
        }

        /// <summary>
        /// Forgets every ScriptableObject made so far (EngineLoop.NewLaunch): FindObjectsOfType finds them no more, and
        /// they compare equal to null, as in a new process a static that kept one holds none.
        /// </summary>
        internal static void ForgetAll()
        {
            lock (Instances)
            {
                foreach (WeakReference<ScriptableObject> reference in Instances)
                {
                    if (reference.TryGetTarget(out ScriptableObject target))
                    {
                        target.destroyed = true;
                    }
                }
                Instances.Clear();
            }
        }

        /// <summary>The ScriptableObjects that are still alive (for FindObjectsOfType).</summary>
        internal static List<ScriptableObject> LiveInstances()
        {
            var live = new List<ScriptableObject>();
            lock (Instances)
            {
                Instances.RemoveAll(reference => !reference.TryGetTarget(out ScriptableObject target) || target.destroyed);
                foreach (WeakReference<ScriptableObject> reference in Instances)
                {
                    if (reference.TryGetTarget(out ScriptableObject target))
                    {
                        live.Add(target);
                    }
                }
            }
            return live;
        }
    }
}
