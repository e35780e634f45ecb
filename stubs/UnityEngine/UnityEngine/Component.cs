// Stand-in of the Unity engine's Component: a part of a GameObject, with the GameObject's lookups.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity attaches a component to its GameObject itself, but here the owner comes from the
    /// thread-static slot that Create fills around Activator.CreateInstance, so a constructor
    /// already sees its gameObject. The constructor empties the slot, and Create's finally empties
    /// it even when the constructor throws.
    /// </summary>
    public class Component : Object
    {
        [ThreadStatic] private static GameObject pendingOwner;
        private readonly GameObject owner;

        public Component()
        {
            owner = pendingOwner;
            pendingOwner = null;
        }

        /// <summary>Creates a component of the given type owned by the given GameObject (constructors see their gameObject).</summary>
        internal static Component Create(Type type, GameObject gameObject)
        {
            pendingOwner = gameObject;
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                pendingOwner = null;
            }
        }

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        internal override string GetObjectName() => owner != null ? owner.name : base.GetObjectName();

        internal override void SetObjectName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public Component[] GetComponentsInChildren(Type type) => owner.GetComponentsInChildren(type);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        /// <summary>Called when the component or its GameObject goes away; Behaviours send their messages here.</summary>
        internal virtual void OnRemoved(bool wasActive)
        {
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (owner != null && !owner.destroyed)
            {
                owner.RemoveComponent(this);
            }
            else
            {
                destroyed = true;
            }
        }
    }
}
