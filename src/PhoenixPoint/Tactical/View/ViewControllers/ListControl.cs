using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    /// <summary>
    /// Builds list rows by cloning prototype objects into a container. The prototypes may live
    /// inside the container itself.
    /// </summary>
    public class ListControl
    {
        private readonly Transform _container;
        private readonly IList<Transform> _prototypeTransforms;
        
        public ListControl(Transform container, UnityEngine.Object rowPrototype) : this(container, new [] { rowPrototype })
        {
            // Empty
        }

        /// <summary>
        /// Each prototype is reduced to its Transform. Anything other than a GameObject, Transform
        /// or Component throws.
        /// </summary>
        public ListControl(Transform container, IList<UnityEngine.Object> rowPrototypes)
        {
            _container = container;
            _prototypeTransforms = new List<Transform>();
            foreach (UnityEngine.Object rowPrototype in rowPrototypes)
            {
                _prototypeTransforms.Add(GetTransform(rowPrototype));
            }
        }

        /// <summary>
        /// Prototypes that are children of the container are only hidden so they can still be
        /// cloned, while every other child is destroyed. Destroy is deferred to the end of the
        /// frame, so removed rows still count as children until then.
        /// </summary>
        public void Clear()
        {
            foreach (Transform child in _container.transform)
            {
                if (_prototypeTransforms.Contains(child))
                {
                    child.gameObject.SetActive(false);
                }
                else
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
        }
        
        /// <summary>
        /// Adds a new row to the list using the first prototype.
        /// This method will throw an exception if no row prototype are defined.
        /// </summary>
        /// <typeparam name="TRow">
        /// Row instance type.
        /// This check is made in runtime inside the implementation.
        /// </typeparam>
        /// <returns>New row instance</returns>
        public TRow AddRow<TRow>()
        {
            return AddRow<TRow>(_prototypeTransforms[0]);
        }

        /// <summary>
        /// Adds a new row to the list using the <c>prototype</c> argument.
        /// This method will throw an exception if no prototype is defined.
        /// </summary>
        /// <typeparam name="TRow">Row instance type.</typeparam>
        /// <param name="prototype">Prototype object to be used as the new row.</param>
        /// <returns>New row instance.</returns>
        public TRow AddRow<TRow>(UnityEngine.Object prototype)
        {
            // The clone is activated because the prototype itself may be hidden. If the row lacks
            // TRow, GetComponent returns null.
            UnityEngine.Object instance = UnityEngine.Object.Instantiate(prototype, _container);
            var rowTransform = GetTransform(instance);
            rowTransform.gameObject.SetActive(true);
            return rowTransform.GetComponent<TRow>();
        }
        
        private Transform GetTransform(UnityEngine.Object obj)
        {
            if (obj is Transform transform)
            {
                return transform;
            }
            if (obj is GameObject gameObject)
            {
                return gameObject.transform;
            }
            if (obj is Component component)
            {
                return component.transform;
            }
            throw new InvalidOperationException("Prototype rows can be GameObject, Transform or Component objects");
        }
    }
}
