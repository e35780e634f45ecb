// Stand-in of the Unity engine's GameObject: holds its components and its Transform, has a name, tag,
// layer and active state, runs its scripts' Awake/OnEnable/OnDisable as it is activated and
// deactivated, and finds objects by name and tag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        private bool activeSelfFlag = true;
        private string tagName = "Untagged";
        private Transform transformComponent;
        internal SceneManager.SceneData ownScene;
        /// <summary>Set while Instantiate builds a copy: no messages are sent until it is complete.</summary>
        internal bool dormant;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformComponent = (Transform)Component.Create(transformType, this);
            ComponentList.Add(transformComponent);
            SceneManager.AddRoot(this, SceneManager.ActiveSceneData);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        /// <summary>A dormant copy under construction by Instantiate.</summary>
        internal GameObject(string name, Type transformType, Transform parent)
        {
            this.name = name;
            dormant = true;
            transformComponent = (Transform)Component.Create(transformType, this);
            ComponentList.Add(transformComponent);
            if (parent != null)
            {
                transformComponent.AttachTo(parent);
            }
            else
            {
                SceneManager.AddRoot(this, SceneManager.ActiveSceneData);
            }
        }

        public Transform transform => transformComponent;

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored as the layer in this stub, while Unity accepts only layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => tagName;
            // Any text becomes the tag in this stub, and null or empty becomes Untagged; Unity
            // throws a UnityException when the tag is not defined in its tag list.
            set => tagName = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// A tag that is not defined just gives false in this stub, where Unity reports it as an
        /// error.
        /// </summary>
        public bool CompareTag(string tag) => tagName == tag;

        public Scene scene => new Scene(transformComponent.root.gameObject.ownScene);

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelfFlag)
                    {
                        return false;
                    }
                }
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            ActiveStateChanged(wasActive);
        }

        /// <summary>Sends the messages due when activeInHierarchy may have changed from the given value.</summary>
        internal void ActiveStateChanged(bool wasActive)
        {
            bool isActive = activeInHierarchy;
            if (dormant || wasActive == isActive)
            {
                return;
            }
            if (isActive)
            {
                Activate(this);
            }
            else
            {
                Deactivate(this);
            }
        }

        /// <summary>
        /// Sends Awake and OnEnable to the scripts of the hierarchies that became active, in
        /// DefaultExecutionOrder order (then in hierarchy and component order).
        /// </summary>
        internal static void Activate(params GameObject[] roots)
        {
            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject root in roots)
            {
                CollectActiveBehaviours(root, behaviours);
            }
            foreach (MonoBehaviour behaviour in behaviours.OrderBy(b => EngineLoop.ExecutionOrderOf(b.GetType())))
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.RunAwake();
                    if (behaviour.gameObject.activeInHierarchy)
                    {
                        behaviour.RunEnable();
                    }
                }
            }
        }

        private static void CollectActiveBehaviours(GameObject go, List<MonoBehaviour> behaviours)
        {
            if (!go.activeSelfFlag || go.destroyed)
            {
                return;
            }
            behaviours.AddRange(go.ComponentList.OfType<MonoBehaviour>());
            foreach (Transform child in go.transformComponent.ChildList)
            {
                CollectActiveBehaviours(child.gameObject, behaviours);
            }
        }

        /// <summary>Sends OnDisable through a hierarchy that was active; children that were inactive are skipped.</summary>
        private static void Deactivate(GameObject go)
        {
            foreach (Component component in go.ComponentList.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.RunDisable();
                    behaviour.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transformComponent.ChildList.ToArray())
            {
                if (child.gameObject.activeSelfFlag)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (destroyed)
            {
                throw new InvalidOperationException("Cannot add a component to a destroyed GameObject.");
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError($"Cannot add component of type {componentType} to {name}.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return ReplaceTransform(componentType);
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type required in require.RequiredTypes)
                {
                    if (GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogError($"Can't add component '{componentType.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            Component component = AddComponentDormant(componentType);
            if (!dormant && activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.RunAwake();
                if (activeInHierarchy && !behaviour.destroyed)
                {
                    behaviour.RunEnable();
                }
            }
            return component;
        }

        internal Component AddComponentDormant(Type componentType)
        {
            Component component = Component.Create(componentType, this);
            ComponentList.Add(component);
            return component;
        }

        private Component ReplaceTransform(Type transformType)
        {
            if (transformType.IsInstanceOfType(transformComponent))
            {
                return transformComponent;
            }
            var replacement = (Transform)Component.Create(transformType, this);
            replacement.TakeOverFrom(transformComponent);
            transformComponent.destroyed = true;
            ComponentList[0] = replacement;
            transformComponent = replacement;
            return replacement;
        }

        /// <summary>Removes a component (Destroy): its messages are sent, and it compares equal to null afterwards.</summary>
        internal void RemoveComponent(Component component)
        {
            if (component is Transform)
            {
                Debug.LogError("Can't destroy Transform component of " + name + ". If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            bool wasActive = !dormant && activeInHierarchy;
            component.OnRemoved(wasActive);
            ComponentList.Remove(component);
            component.destroyed = true;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            bool wasActive = !dormant && activeInHierarchy;
            if (wasActive)
            {
                Deactivate(this);
            }
            TearDown();
            transformComponent.Detach();
            SceneManager.RemoveRoot(this);
        }

        private void TearDown()
        {
            foreach (Component component in ComponentList.ToArray())
            {
                component.OnRemoved(false);
                component.destroyed = true;
            }
            destroyed = true;
            foreach (Transform child in transformComponent.ChildList.ToArray())
            {
                child.gameObject.TearDown();
            }
        }

        /// <summary>Finishes a copy made by Instantiate: sends Awake and OnEnable if it is active.</summary>
        internal void ActivateClone(Dictionary<Object, Object> map)
        {
            foreach (Object copy in map.Values)
            {
                if (copy is GameObject go)
                {
                    go.dormant = false;
                }
            }
            if (activeInHierarchy)
            {
                Activate(this);
            }
        }

        internal void CopyStateFrom(GameObject original)
        {
            activeSelfFlag = original.activeSelfFlag;
            tagName = original.tagName;
            layer = original.layer;
            hideFlags = original.hideFlags;
        }

        private static bool Matches<T>(Component component) => component is T && !component.destroyed;

        public T GetComponent<T>()
        {
            foreach (Component component in ComponentList)
            {
                if (Matches<T>(component))
                {
                    return (T)(object)component;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in ComponentList)
            {
                if (type.IsInstanceOfType(component) && !component.destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() => ComponentList.Where(Matches<T>).Cast<T>().ToArray();

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transformComponent.ChildList.ToArray())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return go;
                }
            }
        }

        private IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = transformComponent; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    yield return t.gameObject;
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in SelfAndDescendants(includeInactive))
            {
                T component = go.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            SelfAndDescendants(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            SelfAndDescendants(includeInactive).SelectMany(go => go.ComponentList.Where(Matches<T>)).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type) =>
            SelfAndDescendants(false).SelectMany(go => go.ComponentList.Where(c => type.IsInstanceOfType(c) && !c.destroyed)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (GameObject go in SelfAndAncestors(includeInactive))
            {
                T component = go.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default;
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in SceneManager.AllLoadedGameObjects())
            {
                if (go.activeInHierarchy && go.name == path[path.Length - 1] && MatchesPath(go.transform, path))
                {
                    return go;
                }
            }
            return null;
        }

        private static bool MatchesPath(Transform transform, string[] path)
        {
            bool rooted = path[0].Length == 0;
            int first = rooted ? 1 : 0;
            for (int i = path.Length - 1; i >= first; i--)
            {
                if (transform == null || transform.name != path[i])
                {
                    return false;
                }
                transform = transform.parent;
            }
            return !rooted || transform == null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives null here, where Unity throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            SceneManager.AllLoadedGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.CompareTag(tag));

        /// <summary>
        /// A tag that is not defined gives an empty array here, where Unity throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            SceneManager.AllLoadedGameObjects().Where(go => go.activeInHierarchy && go.CompareTag(tag)).ToArray();
    }
}
