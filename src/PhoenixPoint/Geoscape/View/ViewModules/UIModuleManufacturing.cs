/*
 * Drives the Geoscape manufacturing screen, which has two modes: queuing item recipes for the
 * Phoenix faction to build, and picking stored items to scrap for resources. Init sets the mode
 * and faction, builds the class filter toggles, fills the queue panel and then the item list
 * through DoFilter. DoFilter combines the selected type tab, the class toggles and any caller
 * filter before RefreshItemList reuses or instantiates list rows. A row click goes through
 * OnItemAction to either the faction's manufacture queue or the scrap queue. In scrap mode two
 * ItemStorage working copies are shared state: single units move between them until ScrapAllItems
 * applies the queue to the faction and Close empties both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.UI;
using Base.UI.MessageBox;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using GameTagsTypes = PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    /// <summary>
    /// Unity UI module whose serialized fields are assigned in the editor; Awake must run before
    /// Init because Init reads _filterButtons, which SetupTypeFilters creates in Awake.
    /// </summary>
    public class UIModuleManufacturing : UIModuleBehavior
    {
        /// <summary>
        /// Selects whether the list shows recipes to queue for manufacture or stored items to queue
        /// for scrapping; Mode changes only through Init.
        /// </summary>
        public enum UIMode
        {
            Manufacture,
            Scrap
        }


        [Header("Linkable objects")] [LinkableUIAsset]
        public RectTransform ClassFilterContainer;

        [LinkableUIAsset] public RectTransform ItemListContainer;
        [LinkableUIAsset] public RectTransform ItemQueueContainer;
        [LinkableUIAsset] public GameObject ProductionQueue;
        [LinkableUIAsset] public GeoManufactureQueueItem CurrentItem;
        [LinkableUIAsset] public Text NoItemsText;
        [LinkableUIAsset] public Text Title;
        [LinkableUIAsset] public VerticalScrollRectScroller ItemTooltipScroller;
        [LinkableUIAsset] public UINavigationalElementsHolder ItemListNavHolder;
        [LinkableUIAsset] public UINavigationalElementsHolder ClassFiltersNavHolder;
        [LinkableUIAsset] public VehicleManufactureInfoController VehicleInfoDataController;

        [Header("Filters")] [LinkableUIAsset] public PhoenixGeneralButton ArmorFilterButton;

        [LinkableUIAsset] public PhoenixGeneralButton EquipmentFilterButton;
        [LinkableUIAsset] public PhoenixGeneralButton VehiclesFilterButton;

        [LinkableUIAsset] public UIManufacturingTooltip Tooltip;
        [LinkableUIAsset] public GameObject ItemInfoTooltipRoot;
        [LinkableUIAsset] public PhoenixGeneralButton ManufactureModeButton;
        [LinkableUIAsset] public PhoenixGeneralButton ScrapModeButton;
        [LinkableUIAsset] public LocalizedTextBind ManufactureText;
        [LinkableUIAsset] public LocalizedTextBind ScrapConfirmationText;
        [LinkableUIAsset] public LocalizedTextBind ScrapWarningText;

        public LocalizedTextBind EquipmentTooltipText;
        public LocalizedTextBind NoEquipmentTooltipText;
        public LocalizedTextBind ArmorTooltipText;
        public LocalizedTextBind NoArmorTooltipText;
        public LocalizedTextBind VehiclesTooltipText;
        public LocalizedTextBind NoVehiclesTooltipText;

        [Header("Prefabs")] [LinkableUIAsset] public GeoManufactureItem ItemListPrefab;

        [LinkableUIAsset] public GeoManufactureItem ScrapQueuePrefab;

        [LinkableUIAsset] public GeoManufactureQueueItem ItemQueueElementPrefab;

        [LinkableUIAsset] public ToggleButton ClassFilterPrefab;


        [Header("Scrap")] [LinkableUIAsset] public LocalizedTextBind ScrapText;

        [LinkableUIAsset] public PhoenixGeneralButton ScrapAllButton;
        [LinkableUIAsset] public ResourceIconContainer ScrapAllButton_Tech;
        [LinkableUIAsset] public ResourceIconContainer ScrapAllButton_Mat;

        [LinkableUIAsset] public GameObject ScrapConfirmation;

        [LinkableUIAsset] public RectTransform ScrapConfirmationContainer;

        [Header("Tags")] public GameTagDef ArmorTag;
        public GameTagDef VehicleTag;
        /// <summary>
        /// Optional extra restriction on recipes. It is applied in manufacture mode both to the
        /// listed items and to which type tabs are enabled, but not in scrap mode, whose items come
        /// from _scrapStorage and whose tabs read the faction inventory.
        /// </summary>
        public Func<IManufacturable, bool> OverrideFilter;

        /// <summary>
        /// Class tags that appear on some manufacturable recipe and belong to a specialization, in
        /// specialization order; entry i pairs with _classFilterButtons[i].
        /// </summary>
        private List<GameTagsTypes.ClassTagDef> _availableClassTags = new List<GameTagsTypes.ClassTagDef>();
        private List<ToggleButton> _classFilterButtons = new List<ToggleButton>();
        /// <summary>
        /// Class tags currently toggled on; starts as every available tag and changes as each class
        /// button is clicked.
        /// </summary>
        private List<GameTagsTypes.ClassTagDef> _classFilter = new List<GameTagsTypes.ClassTagDef>();
        /// <summary>
        /// False while the Vehicles tab is active, so the predicate from GetFilter skips the class
        /// test.
        /// </summary>
        private bool _useClassFilter = true;

        /// <summary>
        /// Active list rows in display order, replaced by RefreshItemList on every DoFilter.
        /// </summary>
        public List<GeoManufactureItem> Items { get; private set; } = new List<GeoManufactureItem>();

        public UIMode Mode { get; private set; }

        private GeoscapeViewContext _context;
        /// <summary>
        /// Row whose details show in the tooltip; kept across list refreshes so
        /// OnCurrentItemsChanged can select it again.
        /// </summary>
        private IManufacturableUIElement _hoveredItem;
        private GeoPhoenixFaction _faction;
        /// <summary>
        /// Scrap queue: units picked for scrapping, one per click, not yet applied to the faction.
        /// </summary>
        private ItemStorage _scrapItems = new ItemStorage();
        /// <summary>
        /// Working copy of the faction inventory that feeds the scrap-mode list; its counts drop as
        /// units move into _scrapItems.
        /// </summary>
        private ItemStorage _scrapStorage = new ItemStorage();
        private PhoenixGeneralButton _activeFilterButton;
        private PhoenixGeneralButton[] _filterButtons;
        /// <summary>
        /// Predicate of the active type tab; the predicate from GetFilter calls it before the class
        /// test.
        /// </summary>
        private Predicate<IManufacturable> _typeFilter;
        private GeoManufactureQueueItem _draggedItem;
        private MessageBox _confirmationBox;
        /// <summary>
        /// True while the scrap queue holds at least one entry that ScrapAllItems has not applied.
        /// </summary>
        public bool HasItemsToScrap => !_scrapItems.IsEmpty;


        /// <summary>
        /// Wires events once for the component's lifetime: the type tabs, the producing slot, the
        /// mode buttons and any list or queue rows already under the containers. Rows created later
        /// are wired where they are created, in RefreshItemList and SetupQueue.
        /// </summary>
        private void Awake()
        {
            SetupTypeFilters();

            // The producing item is queue index 0, so cancelling this slot cancels index 0 and
            // rebuilds the queue panel.
            CurrentItem.OnCancel += e =>
            {
                _faction.Manufacture.Cancel(0);
                SetupQueue();
            };
            CurrentItem.OnEnter += OnEnterSlot;
            CurrentItem.OnExit += OnExitSlot;
            CurrentItem.OnDragHandler += OnDragQueueElement;
            CurrentItem.OnEnterDragHandler += OnEnterDragQueueElement;
            CurrentItem.OnExitDragHandler += OnExitDragQueueElement;
            CurrentItem.SendToTopHandler += SendToTopOfQueue;

            ManufactureModeButton.BaseButton.onClick.AddListener(() => { SetMode(UIMode.Manufacture); });

            ScrapModeButton.BaseButton.onClick.AddListener(() => { SetMode(UIMode.Scrap); });

            // Rows present at load are wired here; RefreshItemList wires only the rows it
            // instantiates, so without this loop reused rows would have no click handlers.
            foreach (GeoManufactureItem item in ItemListContainer.GetComponentsInChildren<GeoManufactureItem>(true))
            {
                item.OnEnter += OnEnterSlot;
                item.OnExit += OnExitSlot;
                item.OnSelected += OnItemAction;
            }

            // SetupQueue wires only rows beyond the count that already existed, so rows present at
            // load get their handlers here.
            foreach (GeoManufactureQueueItem item in ItemQueueContainer.GetComponentsInChildren<GeoManufactureQueueItem>(true))
            {
                item.OnEnter += OnEnterSlot;
                item.OnExit += OnExitSlot;
                item.OnCancel += CancelItem;
                item.SendToTopHandler += SendToTopOfQueue;
                item.OnDragHandler += OnDragQueueElement;
                item.OnEnterDragHandler += OnEnterDragQueueElement;
                item.OnExitDragHandler += OnExitDragQueueElement;
            }

            // Armor is the default type and tab, so _typeFilter is set before any DoFilter call
            // can evaluate it.
            _typeFilter = e => e.RelatedItemDef.Tags.Contains(ArmorTag);
            ArmorFilterButton.TabbingControl.SelectedButton = ArmorFilterButton;

            // Scrap All first asks for confirmation; a Yes answer reaches ScrapAllItems through
            // OnScrapConfirmation.
            ScrapAllButton.BaseButton.onClick.AddListener(ShowScrapConfirmation);
        }

        /// <summary>
        /// Rebuilds the whole screen for a mode; SetMode also calls it when a mode button is
        /// clicked, so it runs repeatedly. order is used only together with filter; with no filter
        /// it is ignored.
        /// </summary>
        public void Init(
            GeoscapeViewContext context,
            Predicate<IManufacturable> filter = null,
            Func<IManufacturable, IComparable> order = null,
            UIMode uIMode = UIMode.Manufacture)
        {
            Mode = uIMode;
            ManufactureModeButton.IsSelected = Mode == UIMode.Manufacture;
            ManufactureModeButton.ResetButtonAnimations();
            ScrapModeButton.IsSelected = Mode == UIMode.Scrap;
            ScrapModeButton.ResetButtonAnimations();

            _context = context;
            Tooltip.InitTooltip(_context);
            // The message box is fetched once and reused by both confirmation dialogs.
            if (_confirmationBox == null)
            {
                _confirmationBox = GameUtl.GetMessageBox();
            }

            // The title term follows the mode, so a mode switch retitles the screen.
            Title.GetComponent<Localize>().SetTerm(Mode == UIMode.Scrap ? ScrapText.LocalizationKey : ManufactureText.LocalizationKey);
            GeoPhoenixFaction faction = _context.ViewerFaction as GeoPhoenixFaction;
            SetFaction(faction);

            // The class toggles are rebuilt on every Init, which turns every class back on.
            SetupClassFilter();

            if (Mode == UIMode.Scrap)
            {
                // Scrap storage is a working copy of the faction inventory and is filled only when
                // it and the scrap queue are both empty. This keeps items already moved into the scrap queue from reappearing when
                // Init runs again through a mode switch. Close empties both copies.
                if (_scrapStorage.IsEmpty && _scrapItems.IsEmpty)
                {
                    _scrapStorage.AddItems(_faction.ItemStorage);
                }
            }

            // Shows the scrap queue and its resource totals in scrap mode, otherwise the
            // manufacture queue.
            SetupQueue();
            if (filter == null)
            {
                // With no caller filter, the first enabled type tab is clicked, which sets
                // _typeFilter and runs DoFilter. This expects at least one tab to be interactable.
                // Otherwise buttonToSelect is null. The tabs are enabled for this mode's items first.
                RefreshFilters();
                PhoenixGeneralButton buttonToSelect = _filterButtons.FirstOrDefault(b => b.IsInteractable());
                ArmorFilterButton.TabbingControl.SelectedButton = buttonToSelect;
                buttonToSelect.BaseButton.onClick.Invoke();
            }
            else
            {
                // A caller filter bypasses both the tab and class filters, so no tab is clicked
                // and _typeFilter keeps its previous value.
                DoFilter(filter, order);
            }

            ItemTooltipScroller.Init(_context.Input);
        }

        /// <summary>
        /// Clears the hover highlight and discards both scrap working copies, so queued but
        /// unconfirmed scraps are dropped without touching the faction inventory; the next
        /// scrap-mode Init refills _scrapStorage from the faction.
        /// </summary>
        public void Close()
        {
            if (_hoveredItem != null)
            {
                _hoveredItem.SetSelected(false);
                _hoveredItem = null;
            }

            _scrapItems.Clear();
            _scrapStorage.Clear();
        }

        /// <summary>
        /// The text is looked up by localization key each time the box is shown, so it follows the
        /// current language.
        /// </summary>
        private void ShowScrapConfirmation()
        {
            string _text = LocalizationManager.GetTranslation(ScrapConfirmationText.LocalizationKey);
            _confirmationBox.ShowModal(_text, MessageBoxIcon.Warning, MessageBoxButtons.YesNo, OnScrapConfirmation, this);
        }

        /// <summary>
        /// Shows the scrap warning with a callback supplied by the caller; this module does not
        /// read the answer itself.
        /// </summary>
        internal void ShowExitScreenConfirmation(MessageBox.MessageBoxCallback callback)
        {
            string _text = LocalizationManager.GetTranslation(ScrapWarningText.LocalizationKey);
            _confirmationBox.ShowModal(_text, MessageBoxIcon.Warning, MessageBoxButtons.YesNo, callback, this);
        }

        /// <summary>
        /// Any answer other than Yes leaves the scrap queue unchanged.
        /// </summary>
        private void OnScrapConfirmation(MessageBoxCallbackResult res)
        {
            if (res.DialogResult == MessageBoxResult.Yes)
            {
                ScrapAllItems();
            }
        }

        /// <summary>
        /// Builds one toggle per class found on the manufacturable recipes. Example: recipes
        /// carrying two class tags plus the all-classes tag give two buttons, since the all-classes
        /// tag is removed and only tags owning a specialization are kept.
        /// </summary>
        public void SetupClassFilter()
        {
            SharedGameTagsDataDef tags = CommonHelpers.GetSharedGameTags();

            // Recipes are read even in scrap mode, so the class buttons reflect what can be built
            // rather than what is in storage.
            IEnumerable<GameTagsTypes.ClassTagDef> itemClassTags = from i in _faction.Manufacture.ManufacturableItems
                                                           from e in i.RelatedItemDef.Tags.OfType<GameTagsTypes.ClassTagDef>()
                                                           select e;
            _availableClassTags = itemClassTags.Distinct().ToList();
            _availableClassTags.Remove(tags.AllClassesItemDef as GameTagsTypes.ClassTagDef);
            // Going through the specializations drops tags without a specialization and puts the
            // rest into specialization order, which becomes the button order.
            IEnumerable<SpecializationDef> classes = tags.Specializations.Where(t => _availableClassTags.Contains(t.ClassTag));
            _availableClassTags = classes.Select(i => i.ClassTag).ToList();
            // The container is asked for one button per kept tag; the loop below pairs button i
            // with specialization i.
            _classFilterButtons = ClassFilterContainer.EnsureActiveComponentsInContainer(ClassFilterPrefab, _availableClassTags.Count).ToList();
            _classFilter = new List<GameTagsTypes.ClassTagDef>(_availableClassTags);
            for (int i = 0; i < _classFilterButtons.Count; ++i)
            {
                // classes is a deferred query, so ElementAt walks it again for each button.
                SpecializationDef _spec = classes.ElementAt(i);
                ToggleButton _classFilterButton = _classFilterButtons[i];
                _classFilterButton.ButtonSprite.sprite = _spec.ViewElementDef.SmallIcon;
                // Reused buttons still hold listeners from a previous Init, which would toggle
                // stale tags and filter again on each click.
                _classFilterButton.ClearOnClickListeners();
                GameTagsTypes.ClassTagDef classTag = _spec.ClassTag;
                // Each click flips this tag's membership in _classFilter and reapplies the
                // filters.
                _classFilterButton.BaseButton.onClick.AddListener(() =>
                {
                    if (_classFilter.Contains(classTag))
                    {
                        _classFilter.Remove(classTag);
                    }
                    else
                    {
                        _classFilter.Add(classTag);
                    }

                    DoFilter();
                });
            }

            // Brings the button states in line with _classFilter, which holds every tag at this
            // point.
            SetClassFilters();
        }

        /// <summary>
        /// Makes each button's on state equal to whether its tag is in _classFilter. After the
        /// Vehicles tab switches all buttons off, this turns the selected ones back on, so they
        /// show the kept selection while not interactable.
        /// </summary>
        private void SetClassFilters()
        {
            for (int i = 0; i < _availableClassTags.Count; ++i)
            {
                GameTagsTypes.ClassTagDef classTag = _availableClassTags[i];
                ToggleButton classFilterButton = _classFilterButtons[i];
                bool val = _classFilter.Contains(classTag);
                // Toggle flips the state, so it runs only when state and membership differ;
                // calling it on every button would invert the matching ones.
                if ((classFilterButton.IsOn && !val) || (!classFilterButton.IsOn && val))
                {
                    classFilterButton.Toggle();
                }
            }

            // The navigation holder's list of interactable elements is refreshed after
            // interactability may have changed.
            ClassFiltersNavHolder.RefreshInteractableList();
        }

        private void SetFaction(GeoPhoenixFaction faction)
        {
            _faction = _context.ViewerFaction as GeoPhoenixFaction;
        }

        /// <summary>
        /// Switching modes reruns the full Init with no filter or order.
        /// </summary>
        private void SetMode(UIMode mode)
        {
            Init(_context, uIMode: mode);
        }

        /// <summary>
        /// Fills the right-hand panel: in scrap mode the scrap queue rows and the Scrap All
        /// resource totals, otherwise the producing item and the waiting queue.
        /// </summary>
        private void SetupQueue()
        {
            if (Mode == UIMode.Scrap)
            {
                ScrapConfirmation.SetActive(true);

                // One row per distinct ItemDef, since _scrapItems is keyed by definition.
                List<GeoManufactureItem> _scrapQueueItems = ScrapConfirmationContainer.EnsureActiveComponentsInContainer(ScrapQueuePrefab, _scrapItems.Items.Count).ToList();
                int i = 0;
                foreach (KeyValuePair<ItemDef, GeoItem> scrapEntry in _scrapItems.Items)
                {
                    GeoManufactureItem _element = _scrapQueueItems[i];
                    _element.Init(scrapEntry.Key, _faction, UIMode.Scrap, _scrapItems, false);
                    // Removing before adding keeps a single handler when the same row is reused on
                    // later calls.
                    _element.OnSelected -= RemoveFromScrapQueue;
                    _element.OnSelected += RemoveFromScrapQueue;

                    ++i;
                }

                // Each total is scrap price times queued count, summed over definitions. Example:
                // 3 of an item worth 10 materials plus 1 worth 5 give 35 materials.
                ScrapAllButton_Mat.SetResource(ResourceType.Materials,
                                               _scrapItems.Items.Sum(t => t.Key.ScrapPrice.ByResourceType(ResourceType.Materials).Value *
                                                                          t.Value.CommonItemData.Count));
                ScrapAllButton_Tech.SetResource(ResourceType.Tech,
                                                _scrapItems.Items.Sum(t => t.Key.ScrapPrice.ByResourceType(ResourceType.Tech).Value *
                                                                           t.Value.CommonItemData.Count));
                return;
            }

            ScrapConfirmation.SetActive(false);

            // The producing item has its own slot, hidden when nothing is in production.
            bool hasCurrent = _faction.Manufacture.Current != null;
            CurrentItem.gameObject.SetActive(hasCurrent);
            if (hasCurrent)
            {
                CurrentItem.Init(_faction.Manufacture.Current, _faction);
            }

            // Rows are counted before the container is resized, so rows past this count are known
            // to be new.
            GeoManufactureQueueItem[] existingRows = ItemQueueContainer.GetComponentsInChildren<GeoManufactureQueueItem>(true);
            // Queue index 0 is the producing item, so the list rows hold the rest, and Max keeps
            // an empty queue at 0 rows. Example: 4 entries give 3 rows, row j-1 showing queue
            // index j for j from 1 to 3.
            int rowCount = Mathf.Max(0, _faction.Manufacture.Count - 1);

            GeoManufactureQueueItem[] queueRows = ItemQueueContainer.EnsureActiveComponentsInContainer(ItemQueueElementPrefab, rowCount).ToArray();
            for (int j = 1; j < _faction.Manufacture.Queue.Count; j++)
            {
                GeoManufactureQueueItem queueRow = queueRows[j - 1];
                queueRow.Init(_faction.Manufacture.Queue[j], _faction);
                // Only rows created by this call get handlers; older rows were wired in Awake or
                // an earlier call, and wiring them again would fire each handler twice.
                if (j > existingRows.Length)
                {
                    queueRow.OnCancel += CancelItem;
                    queueRow.OnEnter += OnEnterSlot;
                    queueRow.OnExit += OnExitSlot;
                    queueRow.SendToTopHandler += SendToTopOfQueue;
                    queueRow.OnDragHandler += OnDragQueueElement;
                    queueRow.OnEnterDragHandler += OnEnterDragQueueElement;
                    queueRow.OnExitDragHandler += OnExitDragQueueElement;
                }
            }
        }

        /// <summary>
        /// Moves one unit of the clicked definition from the scrap queue back into the scrap
        /// storage, then redraws the queue and the list. Throws if the definition is not queued.
        /// </summary>
        private void RemoveFromScrapQueue(IManufacturableUIElement item)
        {
            _scrapItems.Items.TryGetValue(item.ItemDef, out GeoItem _item);
            if (_item == null)
            {
                throw new InvalidOperationException($"No item with def {item} in the scrap queue");
            }

            // The unit moved back is built with the definition's ChargesMax, whereas
            // AddToScrapQueue keeps the item's current charges and ammo.
            _item = new GeoItem(_item.ItemDef, 1, _item.ItemDef.ChargesMax);

            _scrapItems.RemoveItem(_item);
            _scrapStorage.AddItem(_item);

            SetupQueue();

            DoFilter();
        }

        /// <summary>
        /// Applies the scrap queue to the faction: for each definition, ScrapItem is called on the
        /// faction's stored stack with the queued count. Then the queue is cleared, Scrap All is
        /// disabled and the panel redrawn; _scrapStorage already lacks these units.
        /// </summary>
        public void ScrapAllItems()
        {
            foreach (KeyValuePair<ItemDef, GeoItem> tpl in _scrapItems.Items)
            {
                _faction.ItemStorage.Items.TryGetValue(tpl.Key, out GeoItem item);
                _faction.ScrapItem(item, tpl.Value.CommonItemData.Count);
                // A stack whose data is empty after scrapping is removed from the faction storage.
                if (item.CommonItemData.IsEmpty())
                {
                    _faction.ItemStorage.RemoveItem(item);
                }
            }

            _scrapItems.Clear();
            ScrapAllButton.SetInteractable(false);
            SetupQueue();
        }

        /// <summary>
        /// Cancels a queue row in manufacture mode and does nothing in scrap mode. Waiting rows sit
        /// at a sibling index one below their queue index, so sibling 0 cancels queue index 1. The
        /// row is moved last and hidden so the remaining rows keep queue order without a rebuild.
        /// </summary>
        private void CancelItem(GeoManufactureQueueItem item)
        {
            if (Mode == UIMode.Manufacture)
            {
                int queueIndex = 0;
                if (item.QueueElement != _faction.Manufacture.Current)
                {
                    queueIndex = item.transform.GetSiblingIndex() + 1;
                    item.transform.SetAsLastSibling();
                    item.gameObject.SetActive(false);
                }

                _faction.Manufacture.Cancel(queueIndex);
            }
        }

        /// <summary>
        /// Each tab sets _typeFilter, whether class toggles apply and the active button, then
        /// refilters. Armor matches ArmorTag, Vehicles matches VehicleTag and Equipment takes items
        /// with neither tag, so an item with only one of the two tags falls under one tab.
        /// </summary>
        private void SetupTypeFilters()
        {
            ArmorFilterButton.BaseButton.onClick.AddListener(() =>
            {
                _typeFilter = e => e.RelatedItemDef.Tags.Contains(ArmorTag);
                SetClassFiltersAvailability(true);
                _useClassFilter = true;
                _activeFilterButton = ArmorFilterButton;
                DoFilter();
            });
            EquipmentFilterButton.BaseButton.onClick.AddListener(() =>
            {
                _typeFilter = e => !e.RelatedItemDef.Tags.Contains(ArmorTag) && !e.RelatedItemDef.Tags.Contains(VehicleTag);
                SetClassFiltersAvailability(true);
                _activeFilterButton = EquipmentFilterButton;
                _useClassFilter = true;
                DoFilter();
            });
            VehiclesFilterButton.BaseButton.onClick.AddListener(() =>
            {
                _typeFilter = e => e.RelatedItemDef.Tags.Contains(VehicleTag);
                // Vehicles ignore classes: the buttons are disabled and switched off, then
                // SetClassFilters shows the kept selection again so it is intact when another tab
                // is picked.
                SetClassFiltersAvailability(false);
                SetClassFilters();
                _activeFilterButton = VehiclesFilterButton;
                _useClassFilter = false;
                DoFilter();
            });

            // This order is the fallback order Init uses to pick the first enabled tab.
            _filterButtons = new[]
            {
                ArmorFilterButton,
                EquipmentFilterButton,
                VehiclesFilterButton,
            };
        }

        /// <summary>
        /// Disabling also switches every on button off; enabling only restores clicks and leaves
        /// the states as they are.
        /// </summary>
        private void SetClassFiltersAvailability(bool active)
        {
            foreach (ToggleButton filter in _classFilterButtons)
            {
                filter.BaseButton.interactable = active;
                if (filter.IsOn && !active)
                {
                    filter.Toggle();
                }
            }
        }

        /// <summary>
        /// Enables each type tab only when something would fall under it: recipes in manufacture
        /// mode, or items in the faction's ItemStorage rather than _scrapStorage in scrap mode.
        /// Manufacture mode always uses the normal tooltip; scrap mode gives an empty category its
        /// matching empty-category tooltip.
        /// </summary>
        private void RefreshFilters()
        {
            IEnumerable<IManufacturable> availableItemRecipes = _faction.Manufacture.ManufacturableItems;
            if (OverrideFilter != null)
            {
                availableItemRecipes = availableItemRecipes.Where(OverrideFilter);
            }

            if (Mode == UIMode.Manufacture)
            {
                ArmorFilterButton.SetInteractable(availableItemRecipes.Any(i => i.RelatedItemDef.Tags.Contains(ArmorTag)));
                ArmorFilterButton.GetComponent<UITooltipText>().TipKey = ArmorTooltipText;
                EquipmentFilterButton.SetInteractable(availableItemRecipes.Any(i => !i.RelatedItemDef.Tags.Contains(ArmorTag) &&
                                                                                    !i.RelatedItemDef.Tags.Contains(VehicleTag)));
                EquipmentFilterButton.GetComponent<UITooltipText>().TipKey = EquipmentTooltipText;
                VehiclesFilterButton.SetInteractable(availableItemRecipes.Any(i => i.RelatedItemDef.Tags.Contains(VehicleTag)));
                VehiclesFilterButton.GetComponent<UITooltipText>().TipKey = VehiclesTooltipText;
            }
            else
            {
                bool isArmor = _faction.ItemStorage.Items.Any(i => i.Key.Tags.Contains(ArmorTag));
                ArmorFilterButton.SetInteractable(isArmor);
                if (isArmor)
                {
                    ArmorFilterButton.GetComponent<UITooltipText>().TipKey = ArmorTooltipText;
                }
                else
                {
                    ArmorFilterButton.GetComponent<UITooltipText>().TipKey = NoArmorTooltipText;
                }

                bool isEquipment = _faction.ItemStorage.Items.Any(i => !i.Key.Tags.Contains(ArmorTag) && !i.Key.Tags.Contains(VehicleTag));
                EquipmentFilterButton.SetInteractable(isEquipment);
                if (isEquipment)
                {
                    EquipmentFilterButton.GetComponent<UITooltipText>().TipKey = EquipmentTooltipText;
                }
                else
                {
                    EquipmentFilterButton.GetComponent<UITooltipText>().TipKey = NoEquipmentTooltipText;
                }

                bool isVehicle = _faction.ItemStorage.Items.Any(i => i.Key.Tags.Contains(VehicleTag));
                VehiclesFilterButton.SetInteractable(isVehicle);
                if (isVehicle)
                {
                    VehiclesFilterButton.GetComponent<UITooltipText>().TipKey = VehiclesTooltipText;
                }
                else
                {
                    VehiclesFilterButton.GetComponent<UITooltipText>().TipKey = NoVehiclesTooltipText;
                }
            }
        }

        /// <summary>
        /// Central list refresh: updates the tabs, selects items with either the tab and class
        /// predicate or the caller's filter, sorts them and hands them to RefreshItemList, whose
        /// callback restores a selection. With order, items sort by order then DisplayPriority;
        /// otherwise by DisplayPriority alone. OrderBy is stable, so ties keep source order.
        /// </summary>
        private void DoFilter(Predicate<IManufacturable> additionalFilter = null, Func<IManufacturable, IComparable> order = null)
        {
            RefreshFilters();
            IEnumerable<IManufacturable> orderedList = null;
            if (additionalFilter == null)
            {
                // The query is deferred, so the predicate reads _typeFilter and _classFilter when
                // RefreshItemList enumerates it.
                Predicate<IManufacturable> filter = GetFilter(_useClassFilter);
                orderedList = GetItems().Where(i => filter(i));
            }
            else
            {
                orderedList = GetItems().Where(i => additionalFilter(i));
            }

            if (order != null)
            {
                orderedList = orderedList.OrderBy(order).ThenBy(t => t.RelatedItemDef.ViewElementDef.DisplayPriority);
            }
            else
            {
                orderedList = orderedList.OrderBy(t => t.RelatedItemDef.ViewElementDef.DisplayPriority);
            }

            RefreshItemList(orderedList, OnCurrentItemsChanged);
        }

        /// <summary>
        /// In scrap mode the ItemDef keys of _scrapStorage are the listed items, so only
        /// definitions still in the scrap storage appear; OverrideFilter applies only to
        /// manufacture recipes.
        /// </summary>
        private IEnumerable<IManufacturable> GetItems()
        {
            if (Mode == UIMode.Scrap)
            {
                return _scrapStorage.Items.Select(t => t.Key);
            }

            IEnumerable<IManufacturable> _items = _faction.Manufacture.ManufacturableItems;
            if (OverrideFilter != null)
            {
                _items = _items.Where(OverrideFilter);
            }

            return _items;
        }

        /// <summary>
        /// Restores the highlight and tooltip of the last hovered row; does nothing when no row was
        /// hovered.
        /// </summary>
        public void ResetCurrentlySelected()
        {
            if (_hoveredItem != null)
            {
                _hoveredItem.SetSelected(true);
                Tooltip.ShowItem(_hoveredItem, Mode == UIMode.Scrap);
            }
        }

        /// <summary>
        /// A list row click queues one unit for scrap or manufacture by mode; the queue panel is
        /// redrawn only when something was added.
        /// </summary>
        private void OnItemAction(GeoManufactureItem item)
        {
            bool _refreshQueueItems = false;
            if (Mode == UIMode.Scrap)
            {
                _refreshQueueItems = AddToScrapQueue(item);
            }
            else
            {
                _refreshQueueItems = AddToQueue(item);
            }

            if (_refreshQueueItems)
            {
                SetupQueue();
            }
        }

        /// <summary>
        /// Moves one unit of the clicked definition from _scrapStorage into _scrapItems, keeping
        /// its current charges and ammo, and refilters so the list count drops. Throws if the
        /// definition is no longer in the scrap storage. Returns true whenever it does not throw.
        /// </summary>
        private bool AddToScrapQueue(GeoManufactureItem item)
        {
            _scrapStorage.Items.TryGetValue(item.ItemDef, out GeoItem _item);

            if (_item == null)
            {
                throw new InvalidOperationException($"No item with def {item.ItemDef} in the scrap storage of {_faction.Name}");
            }

            _item = new GeoItem(_item.ItemDef, 1, _item.CommonItemData.CurrentCharges, _item.CommonItemData.Ammo);
            _scrapStorage.RemoveItem(_item);
            _scrapItems.AddItem(_item);

            DoFilter();

            return true;
        }

        /// <summary>
        /// Queues one build only when CanManufacture reports no failure reason; any other reason
        /// leaves the queue alone and returns false, so the panel is not redrawn.
        /// </summary>
        private bool AddToQueue(GeoManufactureItem item)
        {
            ItemDef _selectedItem = item.ItemDef;
            GeoPhoenixFaction faction = _context.ViewerFaction as GeoPhoenixFaction;
            bool _refreshQueueItems = item.Manufacturable.CanManufacture(faction) == ItemManufacturing.ManufactureFailureReason.None;
            if (_refreshQueueItems)
            {
                faction.Manufacture.ManufactureItem(_selectedItem);
                item.UpdateItemData();
            }

            return _refreshQueueItems;
        }

        /// <summary>
        /// Moves the element to the front of the faction's queue, rebuilds the panel and highlights
        /// the hovered row again.
        /// </summary>
        private void SendToTopOfQueue(GeoManufactureQueueItem element)
        {
            _faction.Manufacture.PutInFromOfQueue(element.QueueElement);

            SetupQueue();
            _hoveredItem?.SetSelected(true);
        }

        /// <summary>
        /// An item passes when the active tab's predicate matches and, with class filtering on, at
        /// least one of its tags is a selected class or the all-classes tag. Example: on Armor with
        /// one class selected, all-classes armor still shows, but armor tagged only with a
        /// deselected class does not.
        /// </summary>
        private Predicate<IManufacturable> GetFilter(bool useClassFilter)
        {
            SharedGameTagsDataDef sharedTags = CommonHelpers.GetSharedGameTags();
            return e =>
            {
                if (_typeFilter(e))
                {
                    if (!useClassFilter)
                    {
                        return true;
                    }

                    return e.RelatedItemDef.Tags.Any(i => _classFilter.Contains(i) || i == sharedTags.AllClassesItemDef);
                }

                return false;
            };
        }

        /// <summary>
        /// Shows the given items in order, reusing rows under ItemListContainer and instantiating
        /// only the shortfall. Example: 5 existing rows and 8 items init rows 0-4 with items 0-4,
        /// then create and wire three rows for items 5-7. With enough rows, the container is
        /// instead brought to the needed count.
        /// </summary>
        private void RefreshItemList(IEnumerable<IManufacturable> availableItemRecipes, Action callBack = null)
        {
            GeoManufactureItem[] _currentItems = ItemListContainer.GetComponentsInChildren<GeoManufactureItem>(true);
            int _viewNeeds = availableItemRecipes.Count();
            int _currentCount = _currentItems.Length;
            // New-item flags come from the faction's NewEntityKnowledge under the item key,
            // matched by definition Guid; the lookup is skipped when that key is missing.
            bool _hasNewItems = HasNewItems();
            Dictionary<string, List<string>> _newItems = _faction?.NewEntityKnowledge;
            if (Mode == UIMode.Scrap)
            {
                ScrapAllButton.SetInteractable(!_scrapItems.IsEmpty);
            }

            // Rows read counts from the scrap working copy in scrap mode and from the faction
            // inventory otherwise.
            ItemStorage _itemStorage = Mode == UIMode.Scrap ? _scrapStorage : _faction.ItemStorage;
            if (_currentCount >= _viewNeeds)
            {
                Items = ItemListContainer.EnsureActiveComponentsInContainer(ItemListPrefab, _viewNeeds).ToList();

                for (int i = 0; i < Items.Count; i++)
                {
                    IManufacturable _item = availableItemRecipes.ElementAt(i);
                    Items[i].Init(_item, _context.ViewerFaction, Mode, _itemStorage, _hasNewItems && _newItems["item"].Contains(_item.RelatedItemDef.Guid));
                }
            }
            else
            {
                Items.Clear();
                Items.AddRange(_currentItems);
                for (int i = 0; i < _currentCount; i++)
                {
                    // Reused rows in this branch are initialised with the new flag off.
                    _currentItems[i].Init(availableItemRecipes.ElementAt(i), _context.ViewerFaction, Mode, _itemStorage, false);
                }

                _viewNeeds -= _currentCount;
                for (int i = 0; i < _viewNeeds; i++)
                {
                    GeoManufactureItem _item = Instantiate(ItemListPrefab, ItemListContainer);
                    _item.OnEnter += OnEnterSlot;
                    _item.OnExit += OnExitSlot;
                    _item.OnSelected += OnItemAction;
                    IManufacturable _iItem = availableItemRecipes.ElementAt(_currentCount + i);
                    _item.Init(_iItem, _context.ViewerFaction, Mode, _itemStorage, _hasNewItems && _newItems["item"].Contains(_iItem.RelatedItemDef.Guid));
                    Items.Add(_item);
                }
            }

            // Runs after every row is set, so the callback can select Items[0].
            if (callBack != null)
            {
                callBack();
            }


            ItemListNavHolder.RefreshInteractableList();
        }

        private bool HasNewItems()
        {
            return _faction?.NewEntityKnowledge.ContainsKey("item") ?? false;
        }

        /// <summary>
        /// Keeps a selection after the list changes: the hovered row stays selected if its object
        /// is still active in the hierarchy, otherwise the first row is selected. With no rows the
        /// empty text shows and the tooltip hides.
        /// </summary>
        private void OnCurrentItemsChanged()
        {
            if (Items.Count > 0)
            {
                _hoveredItem?.SetSelected(false);
                if (_hoveredItem != null && _hoveredItem.ElementTransform.gameObject.activeInHierarchy)
                {
                    OnEnterSlot(_hoveredItem);
                }
                else
                {
                    GeoManufactureItem _item = Items[0];
                    OnEnterSlot(_item);
                }

                NoItemsText.enabled = false;
            }
            else
            {
                NoItemsText.enabled = true;
                Tooltip.Hide();
            }
        }

        /// <summary>
        /// Moves the highlight to item and fills the tooltip. Either vehicle definition type
        /// switches the scrolling detail area to the vehicle info panel; other items use the item
        /// info panel.
        /// </summary>
        private void OnEnterSlot(IManufacturableUIElement item)
        {
            _hoveredItem?.SetSelected(false);
            _hoveredItem = item;
            _hoveredItem?.SetSelected(true);

            Tooltip.ShowItem(item, Mode == UIMode.Scrap);

            if (item.ItemDef is GroundVehicleItemDef || item.ItemDef is VehicleItemDef)
            {
                ItemInfoTooltipRoot.gameObject.SetActive(false);
                VehicleInfoDataController.gameObject.SetActive(true);
                VehicleInfoDataController.SetVehicleInfo(item.ItemDef);
                ItemTooltipScroller.ScrollRect.content = VehicleInfoDataController.GetComponent<RectTransform>();
            }
            else
            {
                ItemInfoTooltipRoot.gameObject.SetActive(true);
                VehicleInfoDataController.gameObject.SetActive(false);
                ItemTooltipScroller.ScrollRect.content = ItemInfoTooltipRoot.GetComponent<RectTransform>();

                Tooltip.ShowItem(item, Mode == UIMode.Scrap);
            }

            // Only rows of type GeoManufactureItem carry the new flag, which is cleared once the
            // row is entered.
            GeoManufactureItem _manItem = item as GeoManufactureItem;
            if (_manItem != null && _manItem.IsNew)
            {
                _manItem.SetIsNew(false);
            }
        }

        private void OnExitSlot(IManufacturableUIElement item) { }

        private void OnDragQueueElement(GeoManufactureQueueItem element, PointerEventData pointerEventData) { }

        private void OnEnterDragQueueElement(GeoManufactureQueueItem element, PointerEventData pointerEventData) { }

        private void OnExitDragQueueElement(GeoManufactureQueueItem element, PointerEventData pointerEventData) { }
    }
}
