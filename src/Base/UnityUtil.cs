using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace Base
{
    /// <summary>
    /// Helpers for engine objects: hierarchy paths and searches, components, bounds, scenes, and
    /// random picks from lists.
    /// </summary>
    public static class UnityUtil
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// The object, or a real null for a destroyed one, so that ?. can be used on it.
        /// </summary>
        public static T Ref<T>(this T obj) where T : Object
        {
            return obj != null ? obj : null;
        }

        public static IEnumerable<T> GetEnumerator<T>(IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        public static bool ArrayContains<T>(T[] array, T item)
        {
            return array != null && Array.IndexOf(array, item) >= 0;
        }

        public static T GetRandomElement<T>(this IList<T> list, Random random = null)
        {
            if (list == null || list.Count == 0) {
                return default(T);
            }
            return list[(random ?? _random).Next(list.Count)];
        }

        public static T GetRandomElement<T>(this IEnumerable<T> items, Random random = null)
        {
            return GetRandomElement(items as IList<T> ?? items.ToList(), random);
        }

        public static T GetRandomElementReadOnly<T>(IReadOnlyCollection<T> items, Random random = null)
        {
            if (items == null || items.Count == 0) {
                return default(T);
            }
            return items.ElementAt((random ?? _random).Next(items.Count));
        }

        public static IList<T> Shuffle<T>(this IList<T> list, Random random = null)
        {
            Global.Shuffle(list, random ?? _random);
            return list;
        }

        public static T WeightedRandomElement<T>(this IList<T> list, Func<T, float> weight, Random random = null)
        {
            return Global.WeightedRandomElement(list, weight, random ?? _random);
        }

        public static T WeightedRandomElement<T>(this IEnumerable<T> items, Func<T, float> weight, Random random = null)
        {
            return Global.WeightedRandomElement(items.ToList(), weight, random ?? _random);
        }

        #region Hierarchy

        public static Transform[] GetChildren(this Transform parent)
        {
            var children = new Transform[parent.childCount];
            for (int i = 0; i < children.Length; i++) {
                children[i] = parent.GetChild(i);
            }
            return children;
        }

        /// <summary>
        /// The transform and all below it, each parent before its children, children in order.
        /// </summary>
        public static IEnumerable<Transform> GetTransformsInChildrenStable(Transform root)
        {
            yield return root;
            foreach (Transform child in GetChildren(root)) {
                foreach (Transform t in GetTransformsInChildrenStable(child)) {
                    yield return t;
                }
            }
        }

        public static IEnumerable<Transform> GetTransformsInChildrenStable(GameObject root)
        {
            return GetTransformsInChildrenStable(root.transform);
        }

        public static IEnumerable<T> GetComponentsInChildrenStable<T>(this Transform root)
        {
            return GetTransformsInChildrenStable(root).SelectMany(t => t.GetComponents<T>());
        }

        public static Transform FindTransformInChildren(this Transform root, string name)
        {
            return root == null ? null : GetTransformsInChildrenStable(root).FirstOrDefault(t => t.name == name);
        }

        /// <summary>
        /// The path from the root, e.g. "Parent/Child", or from the top of the scene as
        /// "/Parent/Child" when no root is given.
        /// </summary>
        public static string GetFindPath(Transform root, Transform transform)
        {
            if (transform == null) {
                return null;
            }
            var names = new List<string>();
            for (Transform t = transform; t != null && t != root; t = t.parent) {
                names.Insert(0, t.name);
            }
            string path = string.Join("/", names);
            return root == null ? "/" + path : path;
        }

        /// <summary>
        /// Follows the path below the parent, or from the top of the scene without one, creating
        /// the objects that are missing.
        /// </summary>
        public static Transform FindOrCreateTransform(GameObject parent, string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return parent != null ? parent.transform : null;
            }
            Transform current = parent != null ? parent.transform : null;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
                Transform next = current != null
                    ? GetChildren(current).FirstOrDefault(c => c.name == name)
                    : Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.parent == null && t.name == name);
                if (next == null) {
                    next = new GameObject(name).transform;
                    next.SetParent(current, false);
                }
                current = next;
            }
            return current;
        }

        /// <summary>
        /// Follows the path below the transform, creating the missing objects when asked; null
        /// when one is missing and not created.
        /// </summary>
        public static Transform FindOrCreateTransformRelative(this Transform parent, string path, bool create = true)
        {
            Transform current = parent;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
                Transform next = GetChildren(current).FirstOrDefault(c => c.name == name);
                if (next == null) {
                    if (!create) {
                        return null;
                    }
                    next = new GameObject(name).transform;
                    next.SetParent(current, false);
                }
                current = next;
            }
            return current;
        }

        /// <summary>
        /// The object at the path from the top of the scene, created with its parents if missing.
        /// A new one belongs to the active scene (the level's), so the actors and markers under it
        /// go when the level unloads, whichever flag the caller gives.
        /// </summary>
        public static GameObject FindOrCreate(string path, bool levelRoot)
        {
            return FindOrCreateTransform(null, path).gameObject;
        }

        /// <summary>
        /// The object of that name among the loaded scene's objects.
        /// </summary>
        public static Transform FindInScene(string sceneName, string objectName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            if (!scene.IsValid()) {
                return null;
            }
            return scene.GetRootGameObjects().Select(go => FindTransformInChildren(go.transform, objectName)).FirstOrDefault(t => t != null);
        }

        public static Scene GetBuildSceneByName(string sceneName)
        {
            return SceneManager.GetSceneByName(sceneName);
        }

        public static T GetComponent<T>(Scene scene, bool includeInactive)
        {
            foreach (GameObject go in scene.GetRootGameObjects()) {
                T component = go.GetComponentInChildren<T>(includeInactive);
                if (component != null) {
                    return component;
                }
            }
            return default(T);
        }

        public static T GetComponentInParent<T>(Component component, bool includeInactive)
        {
            for (Transform t = component.transform; t != null; t = t.parent) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) {
                    continue;
                }
                T found = t.GetComponent<T>();
                if (found != null) {
                    return found;
                }
            }
            return default(T);
        }

        public static void DestroyChildren(this Transform root, bool immediate)
        {
            foreach (Transform child in GetChildren(root)) {
                if (immediate) {
                    Object.DestroyImmediate(child.gameObject);
                } else {
                    Object.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Reorders the children: a goes before b where before(a, b) holds; the rest keep their
        /// order.
        /// </summary>
        public static void SortSiblings(Transform parent, Func<Transform, Transform, bool> before)
        {
            List<Transform> children = GetChildren(parent).ToList();
            for (int i = 1; i < children.Count; i++) {
                Transform item = children[i];
                int j = i - 1;
                while (j >= 0 && before(item, children[j]) && !before(children[j], item)) {
                    children[j + 1] = children[j];
                    j--;
                }
                children[j + 1] = item;
            }
            for (int i = 0; i < children.Count; i++) {
                children[i].SetSiblingIndex(i);
            }
        }

        public static void ResetTransform(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        public static void CopyTransform(Transform destination, Transform source)
        {
            destination.localPosition = source.localPosition;
            destination.localRotation = source.localRotation;
            destination.localScale = source.localScale;
        }

        /// <summary>
        /// Gives each transform below the destination the local pose of the source transform of
        /// the same name, as far as both hierarchies match.
        /// </summary>
        public static void CopyPoseFrom(this Transform destination, Transform source, Func<Transform, bool> filter = null)
        {
            if (filter == null || filter(destination)) {
                CopyTransform(destination, source);
            }
            foreach (Transform child in GetChildren(destination)) {
                Transform sourceChild = GetChildren(source).FirstOrDefault(c => c.name == child.name);
                if (sourceChild != null) {
                    CopyPoseFrom(child, sourceChild, filter);
                }
            }
        }

        /// <summary>
        /// A new component on the object of the original's type, with the original's field values.
        /// </summary>
        public static Component CopyComponent(GameObject destination, Component original)
        {
            Type type = original.GetType();
            Component copy = destination.AddComponent(type);
            Utils.ReflectionHelper.CopyFields(original, copy, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return copy;
        }

        /// <summary>
        /// Keeps on the object only its Transform and the components of the given types.
        /// </summary>
        public static void FilterInComponents(this GameObject go, params Type[] keep)
        {
            FilterInComponents(go, false, keep);
        }

        /// <summary>
        /// Keeps on the object, and with recursive on the objects below it, only the Transforms and
        /// the components of the given types.
        /// </summary>
        public static void FilterInComponents(this GameObject go, bool recursive, params Type[] keep)
        {
            IEnumerable<Component> components = recursive ? go.GetComponentsInChildren<Component>(true) : go.GetComponents<Component>();
            foreach (Component component in components.ToList()) {
                if (component is Transform || keep.Any(t => t.IsInstanceOfType(component))) {
                    continue;
                }
                Object.DestroyImmediate(component);
            }
        }

        #endregion

        #region Bounds

        public static bool Overlaps(Rect a, Rect b)
        {
            return a.Overlaps(b);
        }

        public static bool Overlaps(Bounds a, Bounds b)
        {
            return a.Intersects(b);
        }

        /// <summary>
        /// The part both bounds share; empty when they do not meet.
        /// </summary>
        public static Bounds GetIntersection(Bounds a, Bounds b)
        {
            Vector3 min = Vector3.Max(a.min, b.min);
            Vector3 max = Vector3.Min(a.max, b.max);
            var result = new Bounds();
            result.SetMinMax(min, Vector3.Max(min, max));
            return result;
        }

        public static bool IsEmpty(this Bounds bounds)
        {
            Vector3 size = bounds.size;
            return size.x <= 0f || size.y <= 0f || size.z <= 0f;
        }

        /// <summary>
        /// The offset that moves the inner bounds inside the outer ones on x and y, or zero.
        /// </summary>
        public static Vector3 ConstrainTo(Bounds inner, Bounds outer)
        {
            Vector3 offset = Vector3.zero;
            for (int axis = 0; axis < 2; axis++) {
                if (inner.min[axis] < outer.min[axis]) {
                    offset[axis] = outer.min[axis] - inner.min[axis];
                } else if (inner.max[axis] > outer.max[axis]) {
                    offset[axis] = outer.max[axis] - inner.max[axis];
                }
            }
            return offset;
        }

        /// <summary>
        /// The world-space box around the rect transform's corners.
        /// </summary>
        public static Bounds GetRectBounds(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            var bounds = new Bounds(corners[0], Vector3.zero);
            for (int i = 1; i < 4; i++) {
                bounds.Encapsulate(corners[i]);
            }
            return bounds;
        }

        /// <summary>
        /// World-space points of the rect: its centre, and the middles of its top, bottom and left edges.
        /// </summary>
        public static Vector3 GetRectMiddleCenter(this RectTransform rectTransform)
        {
            return GetRectPoint(rectTransform, 0.5f, 0.5f);
        }

        public static Vector3 GetRectUpperCenter(this RectTransform rectTransform)
        {
            return GetRectPoint(rectTransform, 0.5f, 1f);
        }

        public static Vector3 GetRectLowerCenter(this RectTransform rectTransform)
        {
            return GetRectPoint(rectTransform, 0.5f, 0f);
        }

        public static Vector3 GetRectMiddleLeft(this RectTransform rectTransform)
        {
            return GetRectPoint(rectTransform, 0f, 0.5f);
        }

        private static Vector3 GetRectPoint(RectTransform rectTransform, float x, float y)
        {
            Rect rect = rectTransform.rect;
            return rectTransform.TransformPoint(new Vector3(Mathf.Lerp(rect.xMin, rect.xMax, x), Mathf.Lerp(rect.yMin, rect.yMax, y), 0f));
        }

        public static Bounds GetGuiBounds(Component component)
        {
            return GetRectBounds((RectTransform)component.transform);
        }

        /// <summary>
        /// The rect of the element in the canvas' reference resolution.
        /// </summary>
        public static Rect GetGuiScreenBounds(UI.UIObjectTrackerHolder holder, Vector2 referenceResolution)
        {
            return GetGuiScreenBounds(holder.UIObjectTracker, referenceResolution);
        }

        public static Rect GetGuiScreenBounds(Component component, Vector2 referenceResolution)
        {
            Bounds bounds = GetGuiBounds(component);
            float scaleX = Screen.width > 0 ? referenceResolution.x / Screen.width : 1f;
            float scaleY = Screen.height > 0 ? referenceResolution.y / Screen.height : 1f;
            return Rect.MinMaxRect(bounds.min.x * scaleX, bounds.min.y * scaleY, bounds.max.x * scaleX, bounds.max.y * scaleY);
        }

        #endregion

        public static void SetText(Text text, string value)
        {
            if (text != null) {
                text.text = value;
            }
        }

        public static void AddCallback(EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> callback)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(callback);
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// The time of the clip's event with that function and a string parameter that starts
        /// with the given text; -1 when the clip has none.
        /// </summary>
        public static float GetEventTime(this AnimationClip clip, string eventName, string stringParameterStart)
        {
            if (clip == null) {
                return -1f;
            }
            foreach (AnimationEvent animEvent in clip.events) {
                if (animEvent.functionName == eventName && (string.IsNullOrEmpty(stringParameterStart) || (animEvent.stringParameter ?? "").StartsWith(stringParameterStart))) {
                    return animEvent.time;
                }
            }
            return -1f;
        }

        public static GameObject FindOrCreate(string path)
        {
            return FindOrCreate(path, false);
        }

        /// <summary>
        /// Like FindTransformInChildren(root, name); inactive objects are searched only with
        /// includeInactive.
        /// </summary>
        public static Transform FindTransformInChildren(this Transform root, string name, bool includeInactive)
        {
            return root == null ? null : GetTransformsInChildrenStable(root).FirstOrDefault(t => t.name == name && (includeInactive || t.gameObject.activeInHierarchy));
        }

        public static Transform FindTransformInChildren(this Transform root, Predicate<Transform> match)
        {
            return root == null ? null : GetTransformsInChildrenStable(root).FirstOrDefault(t => match(t));
        }
    }
}
