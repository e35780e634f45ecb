/*
 * Sets each Bind-marked field of an object, base class fields included, to a game object or
 * component found under a root. BindFields picks a type search over the hierarchy or a name search
 * through FindByName, and writes only values it finds.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// Fills the fields marked with Bind from a hierarchy.
    /// </summary>
    public static class Binder
    {
        /// <summary>
        /// The root defaults to the target's own game object when the target is a component.
        /// Fields whose object or component is not found are left as they are.
        /// </summary>
        public static void BindFields(object target, GameObject root = null)
        {
            if (root == null && target is Component component) {
                root = component.gameObject;
            }
            if (root == null) {
                return;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Going up the base types with DeclaredOnly reaches private fields of base classes,
            // which GetFields on the derived type does not return, and visits each field once.
            for (Type type = target.GetType(); type != null; type = type.BaseType) {
                foreach (FieldInfo field in type.GetFields(flags | BindingFlags.DeclaredOnly)) {
                    Bind bind = field.GetCustomAttribute<Bind>();
                    if (bind == null) {
                        continue;
                    }
                    // The type search includes inactive objects and root itself; the name search
                    // looks only below root. TrimStart removes every leading underscore, so
                    // __target looks for target.
                    object value = bind.BindByType
                        ? root.GetComponentInChildren(field.FieldType, true)
                        : FindByName(root.transform, bind.Name ?? field.Name.TrimStart('_'), field.FieldType);
                    if (value != null) {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static object FindByName(Transform parent, string name, Type type)
        {
            // Depth first: a child, then its subtree, before the next sibling. Names match
            // ignoring case, and a matching child without the component does not end the search.
            foreach (Transform child in parent) {
                if (string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase)) {
                    if (type == typeof(GameObject)) {
                        return child.gameObject;
                    }
                    Component component = child.GetComponent(type);
                    if (component != null) {
                        return component;
                    }
                }
                object found = FindByName(child, name, type);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }
}
