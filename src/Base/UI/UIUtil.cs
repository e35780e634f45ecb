using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Base.UI
{
    /// <summary>
    /// Keeps a container's children in step with what a list shows: the children that carry the
    /// element component are reused in sibling order, missing ones are made from the prefab, and
    /// the ones not needed are deactivated rather than destroyed.
    /// </summary>
    public static class UIUtil
    {
        /// <summary>
        /// Leaves exactly count elements active and returns them in order; with no count every
        /// element is deactivated.
        /// </summary>
        public static List<T> EnsureActiveComponentsInContainer<T>(this Transform container, T prefab, int count = 0) where T : Component
        {
            List<T> elements = GetElements<T>(container);
            while (elements.Count < count)
            {
                elements.Add(CreateElement(container, prefab));
            }
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].gameObject.SetActive(i < count);
            }
            return elements.GetRange(0, count);
        }

        public static List<T> EnsureActiveComponentsInContainer<T>(this Transform container, T prefab, int count, Action<T> init) where T : Component
        {
            List<T> elements = EnsureActiveComponentsInContainer(container, prefab, count);
            elements.ForEach(init);
            return elements;
        }

        /// <summary>
        /// Also adds the active elements to the end of the given list.
        /// </summary>
        public static List<T> EnsureActiveComponentsInContainer<T>(this Transform container, T prefab, int count, List<T> activeElements) where T : Component
        {
            List<T> elements = EnsureActiveComponentsInContainer(container, prefab, count);
            activeElements.AddRange(elements);
            return elements;
        }

        /// <summary>
        /// One active element for each item, bound to it in order.
        /// </summary>
        public static List<T> EnsureActiveComponentsInContainer<T, TData>(this Transform container, T prefab, IEnumerable<TData> items, Action<T, TData> bind) where T : Component
        {
            List<TData> itemList = items.ToList();
            List<T> elements = EnsureActiveComponentsInContainer(container, prefab, itemList.Count);
            for (int i = 0; i < itemList.Count; i++)
            {
                bind(elements[i], itemList[i]);
            }
            return elements;
        }

        /// <summary>
        /// Activates count more elements, reusing inactive ones before making new ones, and puts
        /// them last in the container and into addedElements.
        /// </summary>
        public static void EnsureAddActiveComponentsInContainer<T>(Transform container, T prefab, int count, List<T> addedElements) where T : Component
        {
            Queue<T> inactive = new Queue<T>(GetElements<T>(container).Where(e => !e.gameObject.activeSelf));
            for (int i = 0; i < count; i++)
            {
                T element = inactive.Count > 0 ? inactive.Dequeue() : CreateElement(container, prefab);
                element.gameObject.SetActive(true);
                element.transform.SetAsLastSibling();
                addedElements.Add(element);
            }
        }

        /// <summary>
        /// Adds the element components of every child, active or not, to the list.
        /// </summary>
        public static void GetComponentsFromContainer<T>(this Transform container, List<T> elements) where T : Component
        {
            elements.AddRange(GetElements<T>(container));
        }

        public static T GetComponentUnderCursor<T>(PointerEventData eventData) where T : Component
        {
            GameObject hovered = eventData.pointerCurrentRaycast.gameObject;
            return hovered != null ? hovered.GetComponentInParent<T>() : null;
        }

        /// <summary>
        /// A signed whole number: 3 gives "+3", -2 gives "-2" and 0 gives "0".
        /// </summary>
        public static string StatsWithSign(float value)
        {
            string text = Mathf.RoundToInt(value).ToString(CultureInfo.InvariantCulture);
            return value >= 0.5f ? "+" + text : text;
        }

        /// <summary>
        /// A fraction as a signed percentage: 0.15 with "%" gives "+15%".
        /// </summary>
        public static string PercentageStat(float value, string percentageSign)
        {
            return StatsWithSign(value * 100f) + percentageSign;
        }

        private static List<T> GetElements<T>(Transform container) where T : Component
        {
            List<T> elements = new List<T>();
            foreach (Transform child in container)
            {
                T element = child.GetComponent<T>();
                if (element != null)
                {
                    elements.Add(element);
                }
            }
            return elements;
        }

        private static T CreateElement<T>(Transform container, T prefab) where T : Component
        {
            T element = UnityEngine.Object.Instantiate(prefab, container);
            element.name = prefab.name;
            return element;
        }
    }
}
