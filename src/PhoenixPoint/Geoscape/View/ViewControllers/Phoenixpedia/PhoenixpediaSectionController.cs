/*
 * Drives one category button in the Phoenixpedia. Init binds a category, points the title's
 * localization term at the category title and refreshes the button state. Start wires a click on
 * the button to the Selected callback, which passes this controller. RefreshEntriesState can be
 * called again later to pick up changes in the category's entries.
 */
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Levels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Phoenixpedia
{
    public class PhoenixpediaSectionController : MonoBehaviour
    {
        /// <summary>
        /// Signature for sorting a category's localized entries; OrderFunction holds one, but
        /// nothing in this class calls it.
        /// </summary>
        public delegate IOrderedEnumerable<PhoenixpediaEntryController.LocalizedEntry> OrderFunc(IEnumerable<PhoenixpediaEntryController.LocalizedEntry> elements);

        [Base.UI.LinkableUIAsset]
        public Text Title;

        [Base.UI.LinkableUIAsset]
        public PhoenixGeneralButton Button;

        [Base.UI.LinkableUIAsset]
        public GameObject NewIndicatorRoot;

        public System.Action<PhoenixpediaSectionController> Selected;

        public OrderFunc OrderFunction;

        public PhoenixpediaCategory Category { get; private set; }

        /// <summary>
        /// Reads the button's interactable flag, which RefreshEntriesState sets from whether the
        /// category has any entries.
        /// </summary>
        public bool Enabled => Button.BaseButton.interactable;

        private void Start()
        {
            Title.GetComponent<I2.Loc.Localize>().enabled = true;
            Button.PointerClicked = delegate
            {
                Selected?.Invoke(this);
            };
        }

        public void Init(PhoenixpediaCategory categoty)
        {
            Category = categoty;
            Title.GetComponent<I2.Loc.Localize>().SetTerm(categoty.Title.LocalizationKey);
            RefreshEntriesState();
        }

        public void RefreshEntriesState()
        {
            // An empty category gives a button that is both non-interactable and disabled; the new
            // indicator follows HasNewEntries in either case.
            bool hasEntries = Category.Entries.Count > 0;
            Button.SetInteractable(hasEntries);
            Button.SetEnabled(hasEntries);
            if (hasEntries)
            {
                NewIndicatorRoot.gameObject.SetActive(Category.HasNewEntries);
            }
            NewIndicatorRoot.gameObject.SetActive(Category.HasNewEntries);
        }
    }
}
