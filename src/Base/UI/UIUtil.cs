using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Base.UI
{
    /// <summary>
    /// Keeps the children of a UI container in step with a count or a list of data: the children
    /// that carry the element component are reused in their order, copies of the prefab are added
    /// for the missing ones, and the surplus is switched off.
    /// </summary>
    public static class UIUtil
    {
        /// <summary>
        /// The first count elements under the container, active, in child order; the others are
        /// made inactive.
        /// </summary>
        public static List<T> EnsureActiveComponentsInContainer<T>(this Transform container, T prefab, int count) where T : Component
        {
            List<T> elements = new List<T>();
            foreach (Transform child in container) {
                T element = child.GetComponent<T>();
                if (element == null) {
                    continue;
                }
                bool needed = elements.Count < count;
                child.gameObject.SetActive(needed);
                if (needed) {
                    elements.Add(element);
                }
            }
            while (elements.Count < count) {
                T element = Object.Instantiate(prefab, container);
                element.gameObject.SetActive(true);
                elements.Add(element);
            }
            return elements;
        }

        /// <summary>
        /// As above, then hands each active element to init in order.
        /// </summary>
        public static List<T> EnsureActiveComponentsInContainer<T>(this Transform container, T prefab, int count, Action<T> init) where T : Component
        {
            List<T> elements = EnsureActiveComponentsInContainer(container, prefab, count);
            foreach (T element in elements) {
                init(element);
            }
            return elements;
        }

        /// <summary>
        /// As above, and adds the active elements to the end of results.
        /// </summary>
        public static List<T> EnsureActiveComponentsInContainer<T>(this Transform container, T prefab, int count, List<T> results) where T : Component
        {
            List<T> elements = EnsureActiveComponentsInContainer(container, prefab, count);
            results.AddRange(elements);
            return elements;
        }

        /// <summary>
        /// One active element for each data item, bound to it in order.
        /// </summary>
        public static List<T> EnsureActiveComponentsInContainer<T, TData>(this Transform container, T prefab, IEnumerable<TData> data, Action<T, TData> bind) where T : Component
        {
            List<TData> items = data.ToList();
            List<T> elements = EnsureActiveComponentsInContainer(container, prefab, items.Count);
            for (int i = 0; i < items.Count; i++) {
                bind(elements[i], items[i]);
            }
            return elements;
        }
    }
}
