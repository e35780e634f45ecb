// Stand-in of the Unity engine's Object: identity, names, the null comparison of destroyed objects,
// Instantiate (copies), Destroy (at the end of the frame), DontDestroyOnLoad and the Find functions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;
        private int instanceId = Interlocked.Increment(ref lastInstanceId);
        private string objectName = string.Empty;
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get => GetObjectName();
            set => SetObjectName(value);
        }

        internal virtual string GetObjectName() => objectName;

        internal virtual void SetObjectName(string value) => objectName = value ?? string.Empty;

        public int GetInstanceID() => instanceId;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other is Object otherObject)
            {
                return this == otherObject;
            }
            return other == null && destroyed;
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        private static bool IsAlive(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return xAlive == yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// The allowDestroyingAssets flag is ignored here, so any live object is torn down at once.
        /// Unity instead refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsAlive(obj))
            {
                obj.DestroyNow();
            }
        }

        /// <summary>Runs the object's own teardown (OnDisable, OnDestroy, detaching) and marks it destroyed.</summary>
        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go))
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects.");
                return;
            }
            SceneManager.MoveToDontDestroyOnLoad(go);
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => CloneObject(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => CloneObject(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            CloneObject(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            CloneObject(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            CloneObject(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)CloneObject(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)CloneObject(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)CloneObject(original, parent, true, position, rotation);

        private static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                Object copy = ObjectCopier.CloneAsset(original);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject scriptable)
                {
                    scriptable.RunCreationMessages();
                }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = ObjectCopier.CloneHierarchy(sourceObject, map);
            clone.name = sourceObject.name + "(Clone)";
            Transform cloneTransform = clone.transform;
            if (parent != null)
            {
                cloneTransform.SetParentWithoutActivation(parent, false);
            }
            if (position != null)
            {
                cloneTransform.SetPositionAndRotation(position.Value, rotation.Value);
            }
            else if (parent == null || worldPositionStays)
            {
                Transform source = sourceObject.transform;
                cloneTransform.SetWorldPose(source.position, source.rotation, source.lossyScale);
            }
            clone.ActivateClone(map);
            return original is Component ? map[original] : clone;
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindLoadedObjects(typeof(T), includeInactive).OfType<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindLoadedObjects(type, false).ToArray();

        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FindLoadedObjects(type, includeInactive).ToArray();

        internal static IEnumerable<Object> FindLoadedObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in SceneManager.AllLoadedGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component component in go.ComponentList)
                {
                    if (IsAlive(component) && type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
            foreach (ScriptableObject scriptable in ScriptableObject.LiveInstances())
            {
                if (type.IsInstanceOfType(scriptable))
                {
                    yield return scriptable;
                }
            }
        }

        internal void AssignNewInstanceId()
        {
            instanceId = Interlocked.Increment(ref lastInstanceId);
            destroyed = false;
        }
    }
}
