/*
 * Drives the Phoenixpedia screen, which has one tab per category, a filtered list of entry rows
 * for the selected category and a detail pane for one entry. Init builds the tabs, and clicking a
 * tab calls SelectCategory, which prepares localized entry data, rebuilds the rows through
 * ShowFilteredEntries and selects the first active row. Hovering a row calls SelectEntry, and
 * ApplyTextFilter rebuilds the rows and reselects. SelectEntry fills the detail pane but keeps the
 * description at zero alpha until Update lays it out on a frame when it is visible. The module
 * also acts as the interpolation source for item descriptions and answers keys from the current
 * item's abilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Input;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Utils;
using Base.Utils.Maths;
using I2.Loc;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers.Phoenixpedia;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityTools.UI.QuasaTra;
namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModulePhoenixpedia : UIModuleBehavior, IInterpolatableObject
    {
        [LinkableUIAsset]
        public InputField SearchField;

        [LinkableUIAsset]
        public VerticalScrollRectScroller ScrollController;

        [Header("Tabs bindings")]
        [LinkableUIAsset]
        public ButtonTabbingController TabsContainer;

        [LinkableUIAsset]
        public PhoenixpediaSectionController CategoryPrefab;

        [Header("Entry list bindings")]
        [LinkableUIAsset]
        public Transform EntriesContainer;

        [LinkableUIAsset]
        public PhoenixpediaEntryController EntryPrefab;

        [Header("Entry info bindings")]
        [LinkableUIAsset]
        public Image EntryImage;

        [LinkableUIAsset]
        public Text EntryTitle;

        [LinkableUIAsset]
        public QuasaTra EntryDescriptionText;

        [LinkableUIAsset]
        public ScrollRect DescriptionScroll;

        [LinkableUIAsset]
        public CanvasGroup EntryDescriptionRoot;

        [LinkableUIAsset]
        public UIPhoenixpediaItemTooltip ItemTooltip;

        [LinkableUIAsset]
        public GameObject EntryImageRoot;

        [LinkableUIAsset]
        public VerticalScrollRectScroller EntryScrollController;

        /// <summary>
        /// The entry last shown in the detail pane, which GetValue reads; selecting a null entry
        /// leaves it unchanged.
        /// </summary>
        private PhoenixpediaEntry _currentEntry;

        /// <summary>
        /// Set by SelectEntry whenever a description is shown, and cleared by Update after the
        /// description has been laid out and revealed.
        /// </summary>
        private bool _queryWhenVisible;

        public event Action<PhoenixpediaEntryController> EntrySelected;

        public event Action<PhoenixpediaSectionController> SectionSelected;

        /// <summary>
        /// Returns the live _tabs list, so its contents follow later calls to Init and Uninit.
        /// </summary>
        public IEnumerable<PhoenixpediaSectionController> Sections
        {
            get
            {
                return this._tabs;
            }
        }

        public PhoenixpediaSectionController CurrentSection { get; private set; }

        public void Awake()
        {
            // Seeds the tabbing list from the section controllers already under the container;
            // Init replaces it if it ends up creating more tabs. Localize is enabled so that
            // SetTerm in SelectEntry changes the title text.
            TabsContainer.TabbingList = TabsContainer.GetComponentsInChildren<PhoenixpediaSectionController>().Select(s => s.Button).ToArray();
            EntryTitle.GetComponent<Localize>().enabled = true;
        }

        public void Init(IEnumerable<PhoenixpediaCategory> categories, InputController input)
        {
            this.ItemTooltip.Init(null);
            // Cleared first because InitCategory adds each section it initialises, so calling Init
            // again without this would list tabs twice.
            _tabs.Clear();
            UIUtil.EnsureActiveComponentsInContainer<PhoenixpediaSectionController, PhoenixpediaCategory>(TabsContainer.transform, CategoryPrefab, categories, InitCategory);
            // The list is replaced only when it is too short. For example, with 3 buttons found in
            // Awake and 5 categories it is rebuilt with 5 buttons; with 5 or more buttons it is
            // kept as is.
            if (this.TabsContainer.TabbingList.Length < this._tabs.Count)
            {
                this.TabsContainer.TabbingList = (from s in this._tabs
                                                  select s.Button).ToArray<PhoenixGeneralButton>();
            }
            this.ScrollController.Init(input);
            this.EntryScrollController.Init(input);
        }

        /// <summary>
        /// Resets the filter and both controller lists, but does not destroy rows or reset
        /// CurrentSection or the localized entry pool.
        /// </summary>
        public void Uninit()
        {
            this._textFilter = string.Empty;
            this._tabs.Clear();
            this._entries.Clear();
        }

        public void SelectCategory(PhoenixpediaCategory category)
        {
            // Scrolls the entry list back to the top for the new category.
            EntriesContainer.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            // InitEntry adds every row it initialises, so this clear keeps _entries to the rows
            // built for this category.
            _entries.Clear();
            CurrentSection = null;
            if (category != null)
            {
                PhoenixpediaSectionController phoenixpediaSectionController = _tabs.FirstOrDefault(t => t.Category == category);
                if (phoenixpediaSectionController != null)
                {
                    TabsContainer.SelectedButton = phoenixpediaSectionController.Button;
                    CurrentSection = phoenixpediaSectionController;
                    List<PhoenixpediaEntry> entries = CurrentSection.Category.Entries;
                    // The pool only grows and reuses its objects. With 12 held and 20 entries, 8
                    // are added and all 20 are re-initialised; with 30 held, only the first 20 are
                    // re-initialised, and ShowFilteredEntries takes only that many.
                    int missingEntries = entries.Count - _locEntries.Count;
                    for (int i = 0; i < missingEntries; i++)
                    {
                        _locEntries.Add(new PhoenixpediaEntryController.LocalizedEntry());
                    }
                    for (int j = 0; j < entries.Count; j++)
                    {
                        _locEntries[j].Init(entries[j]);
                    }
                    ShowFilteredEntries();
                    SelectDefaultEntry();
                    Action<PhoenixpediaSectionController> sectionSelected = SectionSelected;
                    if (sectionSelected != null)
                    {
                        sectionSelected(phoenixpediaSectionController);
                    }
                    return;
                }
            }
            // No category, or no tab for it: the container is set to zero active rows,
            // SelectDefaultEntry then clears the detail pane, and listeners receive null.
            UIUtil.EnsureActiveComponentsInContainer<PhoenixpediaEntryController>(EntriesContainer, EntryPrefab, 0);
            SelectDefaultEntry();
            Action<PhoenixpediaSectionController> sectionSelected2 = SectionSelected;
            if (sectionSelected2 == null)
            {
                return;
            }
            sectionSelected2(null);
        }

        private void SelectDefaultEntry()
        {
            // Takes the first controller in _entries whose GameObject is itself active; if there
            // is none the entry is null and SelectEntry hides the detail pane.
            PhoenixpediaEntry entry = (from e in this._entries
                                       where e.gameObject.activeSelf
                                       select e).FirstOrDefault<PhoenixpediaEntryController>()?.Entry;
            this.SelectEntry(entry);
        }

        private void ShowFilteredEntries()
        {
            // Reads CurrentSection without a null check, so this method needs a selected section.
            List<PhoenixpediaEntry> entries = this.CurrentSection.Category.Entries;
            // Take limits the data to this category, because the pool may still hold objects from
            // a larger category.
            IEnumerable<PhoenixpediaEntryController.LocalizedEntry> shownEntries = this._locEntries.Take(entries.Count);
            // The filter is already lowercased by ApplyTextFilter and matched as a substring of
            // the stored lowercase title. For example, typing "Rifle" becomes "rifle", which
            // matches a title stored as "assault rifle".
            if (!string.IsNullOrEmpty(_textFilter))
            {
                shownEntries = from s in shownEntries
                             where s.LocalizedTitleLower.Contains(this._textFilter)
                             select s;
            }
            // The section's optional ordering runs after filtering, so it only sees the entries
            // that matched.
            if (this.CurrentSection.OrderFunction != null)
            {
                shownEntries = this.CurrentSection.OrderFunction(shownEntries);
            }
            // InitEntry, passed as the callback, registers each row in _entries and makes hovering
            // the row select its entry.
            UIUtil.EnsureActiveComponentsInContainer<PhoenixpediaEntryController, PhoenixpediaEntryController.LocalizedEntry>(this.EntriesContainer, this.EntryPrefab, shownEntries, new Action<PhoenixpediaEntryController, PhoenixpediaEntryController.LocalizedEntry>(this.InitEntry));
        }

        public void SelectEntry(PhoenixpediaEntry entry)
        {
            PhoenixpediaEntryController entryController = null;
            if (entry != null)
            {
                // The controller stays null when the entry has no row in _entries; SetInspected is
                // then skipped and listeners receive null.
                entryController = this._entries.FirstOrDefault((PhoenixpediaEntryController e) => e.Entry == entry);
                // Stored before the description is built, because GetValue reads it during the
                // interpolation below.
                _currentEntry = entry;
                EntryImage.sprite = entry.GetDetalImage();
                // The image area is hidden when the entry has no detail image.
                EntryImageRoot.gameObject.SetActive(EntryImage.sprite != null);
                EntryTitle.GetComponent<Localize>().SetTerm(entry.Title.LocalizationKey);
                EntryTitle.gameObject.SetActive(true);
                // Item entries are interpolated with this module as the value source, and all
                // other entries use their plain localized description.
                string description = entry.Source is ItemDef ? ((ItemDef)entry.Source).ViewElementDef.GetInterpolatedDescription(this) : entry.Description.Localize(null);
                EntryDescriptionText.gameObject.SetActive(true);
                EntryDescriptionText.Text = description;
                bool isTacticalItem = entry.Source is TacticalItemDef;
                // The stat tooltip is shown only for tactical items and hidden for every other
                // entry.
                ItemTooltip.gameObject.SetActive(isTacticalItem);
                if (isTacticalItem)
                {
                    ItemTooltip.ShowItem((TacticalItemDef)entry.Source);
                }
            }
            else
            {
                EntryImageRoot.gameObject.SetActive(false);
                EntryTitle.gameObject.SetActive(false);
                EntryDescriptionText.gameObject.SetActive(false);
                ItemTooltip.gameObject.SetActive(false);
            }
            // A shown description stays invisible until Update lays it out. On a null entry the
            // text is inactive, so the flag is left as it was.
            if (EntryDescriptionText.gameObject.activeSelf)
            {
                _queryWhenVisible = true;
                EntryDescriptionRoot.alpha = 0f;
            }
            if (entryController != null)
            {
                entryController.SetInspected();
            }
            Action<PhoenixpediaEntryController> entrySelected = EntrySelected;
            if (entrySelected != null)
            {
                entrySelected(entryController);
            }
            // Runs whether or not an entry was given, as long as a section is selected.
            PhoenixpediaSectionController currentSection = CurrentSection;
            if (currentSection == null)
            {
                return;
            }
            currentSection.RefreshEntriesState();
        }

        private void InitCategory(PhoenixpediaSectionController element, PhoenixpediaCategory category)
        {
            element.Init(category);
            // Assigning the delegate instead of adding to it means that re-initialising a section
            // does not stack handlers.
            element.Selected = new Action<PhoenixpediaSectionController>(this.OnTabSelected);
            this._tabs.Add(element);
        }

        private void InitEntry(PhoenixpediaEntryController element, PhoenixpediaEntryController.LocalizedEntry entry)
        {
            element.Init(entry);
            // Hovering is enough to change the detail pane; no click is needed.
            element.PointerEntered = new Action<PhoenixpediaEntryController>(this.OnEntryHover);
            this._entries.Add(element);
        }

        private void OnEntryHover(PhoenixpediaEntryController element)
        {
            this.SelectEntry(element.Entry);
        }

        private void OnTabSelected(PhoenixpediaSectionController element)
        {
            this.SelectCategory(element.Category);
        }

        public void ApplyTextFilter(string filter)
        {
            // Lowercasing first means "Rifle" and "rifle" count as the same filter and return
            // early without a rebuild. A null filter throws here, and ShowFilteredEntries below
            // needs a selected section.
            filter = filter.ToLowerInvariant();
            if (_textFilter == filter)
            {
                return;
            }
            _textFilter = filter;
            ShowFilteredEntries();
            SelectDefaultEntry();
        }

        private void Update()
        {
            // Uses activeInHierarchy so layout waits until the whole module is visible. Content
            // set while the screen is hidden is laid out on the first frame it is shown, and only
            // then is the alpha restored.
            if (EntryDescriptionText.gameObject.activeInHierarchy && _queryWhenVisible)
            {
                EntryDescriptionText.UpdateContent();
                _queryWhenVisible = false;
                EntryDescriptionRoot.alpha = 1f;
            }
        }

        /// <summary>
        /// Looks through the current item's abilities in order and returns the first non-null value
        /// from one that implements IInterpolatableObject. Returns null when the entry is not an
        /// item or no ability knows the key.
        /// </summary>
        public object GetValue(string key)
        {
            if(_currentEntry != null && _currentEntry.Source is ItemDef)
            {
                foreach (var ability in ((ItemDef)_currentEntry.Source).Abilities)
                {
                    if (ability is IInterpolatableObject)
                    {
                        IInterpolatableObject interpolatableAbility = ability as IInterpolatableObject;
                        var value = interpolatableAbility.GetValue(key);
                        if (value != null)
                            return value;
                    }
                }
            }
            return null;
        }

        private readonly List<PhoenixpediaSectionController> _tabs = new List<PhoenixpediaSectionController>();

        /// <summary>
        /// Holds the rows built since the last SelectCategory or Uninit, in the order InitEntry
        /// registered them; SelectDefaultEntry picks from it.
        /// </summary>
        private readonly List<PhoenixpediaEntryController> _entries = new List<PhoenixpediaEntryController>();

        private string _textFilter = string.Empty;

        /// <summary>
        /// Pool of localized entry data shared across categories, which grows to the size of the
        /// largest category shown.
        /// </summary>
        private readonly List<PhoenixpediaEntryController.LocalizedEntry> _locEntries = new List<PhoenixpediaEntryController.LocalizedEntry>();
    }
}
