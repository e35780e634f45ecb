// Stand-in of the Unity engine's Component: a part of a GameObject, with the GameObject's lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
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

        public Component GetComponent(string type) => owner.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);

        public Component[] GetComponents(Type type) => owner.GetComponents(type);

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type) => owner.GetComponentInChildren(type);

        public Component GetComponentInChildren(Type type, bool includeInactive) => owner.GetComponentInChildren(type, includeInactive);

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(List<T> results) => owner.GetComponentsInChildren(results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);

        public Component[] GetComponentsInChildren(Type type) => owner.GetComponentsInChildren(type);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => owner.GetComponentsInChildren(type, includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        public Component GetComponentInParent(Type type) => owner.GetComponentInParent(type);

        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => owner.GetComponentsInParent(includeInactive, results);

        public void SendMessage(string methodName) => owner.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);

        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            owner.SendMessageUpwards(methodName, value, options);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            owner.BroadcastMessage(methodName, parameter, options);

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
