/*
 * Builds a list of option rows from any sequence of objects and passes row events on to its own
 * listeners. SetOptions first unhooks the previous rows. It then lets the container create or
 * reuse prefab instances, with the bind function filling each one, and numbers and subscribes to
 * the resulting rows in child order. Pointer enter passes the row on through OnPointerOverElement,
 * pointer exit passes null, and a click on a row's button raises OnElementSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Home.View.ViewControllers
{
    public class OptionListViewController : MonoBehaviour
    {
        [LinkableUIAsset]
        public Transform Container;
        [LinkableUIAsset]
        public GameOptionViewController GameOptionPrefab;

        public bool IsMultiselectable;
        public List<GameOptionViewController> Elements { get; private set; } = new List<GameOptionViewController>();

        /// <summary>
        /// Gets all selected options.
        /// </summary>
        public IEnumerable<GameOptionViewController> Selected
        {
            get
            {
                // Lazily evaluated, so each enumeration reads the rows' selection state at that
                // moment.
                return this.Elements.Where(s => s.IsSelected);
            }
        }

        public event Action<GameOptionViewController> OnPointerOverElement;
        public event Action<GameOptionViewController> OnElementSelected;

        /// <summary>
        /// Populate all options with the given option list.
        /// </summary>
        public void SetOptions<TObject>(IEnumerable<TObject> optionsList, Action<GameOptionViewController, TObject> bindFunction)
        {
            foreach (var element in Elements)
            {
                // Unhooking before the rebuild means a row that is still in the container
                // afterwards ends up with one pointer subscription, not two.
                element.PointerEnter -= Element_PointerEnter;
                element.PointerExit -= Element_PointerExit;
                element.RemoveAllClickListeners();
            }

            this.Elements.Clear();

            Container.EnsureActiveComponentsInContainer(this.GameOptionPrefab, optionsList, bindFunction);

            var optionIndex = 0;
            // GetComponentsInChildren returns only active components by default, in hierarchy
            // order. So OptionIndex counts the active rows from zero; for example, three active
            // rows get 0, 1 and 2.
            foreach (var element in Container.GetComponentsInChildren<GameOptionViewController>())
            {
                element.OptionIndex = optionIndex;
                optionIndex++;
                
                this.Elements.Add(element);
                // Since C# 5 the foreach variable is a new variable on each iteration, so each
                // lambda reports its own row.
                element.SelectButton.PointerClicked += () =>
                {
                    OnElementSelected?.Invoke(element);
                };

                element.PointerEnter += Element_PointerEnter;
                element.PointerExit += Element_PointerExit;
            }
        }

        private void Element_PointerEnter(GameOptionViewController element)
        {
            OnPointerOverElement?.Invoke(element);
        }

        private void Element_PointerExit(GameOptionViewController element)
        {
            // Null tells listeners the pointer has left a row, so they can fall back to a default.
            OnPointerOverElement?.Invoke(null);
        }
    }
}
