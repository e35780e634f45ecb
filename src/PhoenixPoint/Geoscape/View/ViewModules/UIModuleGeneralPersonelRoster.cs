/*
 * Builds and drives a scrollable roster of character rows, filled either from a list of character
 * containers or from a flat list of tactical units under one container. Each Init call first hides
 * every row under RosterList. It then picks the filter for the requested mode, sizes the scroll
 * area, and shows that filter's column headers. Next it reuses the rows that exist for that
 * filter, instantiates more when there are too few, fills them in order, and leaves only the used
 * rows active. Row events are routed back here to track single or multiple selection, the hover
 * highlight and transfer requests, which are then raised through the public callbacks.
 */
using Base.UI;
using PhoenixPoint.Common.Audio;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    /// <summary>
    /// A roster row is reused rather than destroyed, so Slots can hold more rows than characters;
    /// rows beyond the used count are kept inactive and unselected.
    /// </summary>
    public class UIModuleGeneralPersonelRoster : UIModuleBehavior
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public Transform RosterList;

        [LinkableUIAsset]
        public GeoRosterItem RosterItemPrefab;

        [LinkableUIAsset]
        public Transform ItemRollOver;

        [LinkableUIAsset]
        public UnityEngine.UI.Button CloseButton;

        [LinkableUIAsset]
        public VerticalScrollRectScroller ScrollController;

        [LinkableUIAsset]
        public UINavigationalElementsHolder NavigationHolder;

        [LinkableUIAsset]
        public GeoRosterActionMenu TransferActionMenu;

        /// <summary>
        /// One entry per filter mode. Init takes the first entry whose Filter matches the requested
        /// mode and throws if none matches.
        /// </summary>
        public List<GeoRosterFilter> Filters;

        /// <summary>
        /// Replaced on each Init with the reusable rows of the active filter's row type, plus any
        /// newly instantiated ones.
        /// </summary>
        public List<GeoRosterItem> Slots { get; private set; } = new List<GeoRosterItem>();

        public Action<GeoRosterItem> OnSlotSelected;
        /// <summary>
        /// Raised with the row and the source and destination containers once the transfer action
        /// menu starts a transfer.
        /// </summary>
        public Action<GeoRosterItem, IGeoCharacterContainer, IGeoCharacterContainer> OnSlotTransferInitiated;
        public Action<GeoRosterItem> OnSlotCharacterInfoButtonClicked;

        public GeoRosterItem SelectedSlot;
        /// <summary>
        /// Recreated empty by both Init overloads, so a multi-selection does not survive a re-init;
        /// SelectedSlot is not reset there.
        /// </summary>
        public List<GeoRosterItem> SelectedSlots;

        private GeoscapeViewContext _context;
        /// <summary>
        /// The row under the pointer, or null after the pointer leaves; it lets the rollover follow
        /// the row while scrolling.
        /// </summary>
        private GeoRosterItem _hoverSlot;
        private List<IGeoCharacterContainer> _characterContainers;
        /// <summary>
        /// Decides whether a row counts as selected; it is built only while no check exists yet, so
        /// the first Init fixes the selection mode it uses.
        /// </summary>
        private Predicate<GeoRosterItem> _selectedCheck;
        private RosterSelectionMode _preferedSelectionMode;

        /// <summary>
        /// Looked up on every access, so an InventorySound component must sit on this same object.
        /// </summary>
        private InventorySound InventorySound => GetComponent<InventorySound>();

        private void Awake()
        {
            // Includes inactive children, so every row already in the hierarchy is wired here
            // exactly once; rows created later are wired in InitRosterSlots.
            var slots = GetComponentsInChildren<GeoRosterItem>(true);
            foreach (var slot in slots)
            {
                slot.OnSelected += SlotSelectedHandler;
                slot.OnDoubleClicked += EditSoldierHandler;
                slot.OnPointerEntered += SlotEnteredHandler;
                slot.OnPointerExited += SlotExitedHandler;

                slot.OnRosterTransferButtonClicked += SlotTransferButtonClicked;
                slot.OnCharacterInformationButtonClicked += SlotCharacterInformationButtonClicked;
            }
            TransferActionMenu.ActionMenuTransferInitiated += OnActionMenuTransferInitiated;
        }

        private void OnEnable()
        {
            // Keeps the hover highlight hidden each time the module is shown, until a pointer
            // enters a row.
            ItemRollOver.GetComponent<Canvas>().enabled = false;
        }

        // Sets the roster depends on given context with a primary container
        public void Init(GeoscapeViewContext context, List<IGeoCharacterContainer> characterContainers,
            IGeoCharacterContainer primaryContainer, GeoRosterFilterMode filterMode,
            RosterSelectionMode preferableSelectionMode = RosterSelectionMode.SingleSelect)
        {
            _context = context;
            _preferedSelectionMode = preferableSelectionMode;
            SelectedSlots = new List<GeoRosterItem>();

            // Make sure the primary container is placed first
            // later on when we start instantiating roster items
            // this fixes some issues with ordering :)
            if (primaryContainer != null)
            {
                // Builds a new list with the primary container first and the others in their given
                // order. Any entry equal to the primary is dropped, so it is not listed twice. For
                // example, containers [B, A, C] with primary A become [A, B, C]. The primary is
                // added even when it was not in the list.
                List<IGeoCharacterContainer> sortedCharacterContainers =
                    new List<IGeoCharacterContainer>() { primaryContainer };
                sortedCharacterContainers.AddRange(characterContainers.Where(c => c != primaryContainer));
                _characterContainers = sortedCharacterContainers;
            }
            else
            {
                _characterContainers = characterContainers;
            }

            // Single select compares against SelectedSlot; multi select looks the row up in
            // SelectedSlots. Any other mode leaves the check null, and rows then stay unselected.
            if (_selectedCheck == null)
            {
                if (_preferedSelectionMode == RosterSelectionMode.SingleSelect)
                {
                    _selectedCheck = s => SelectedSlot == s;
                }
                else if (_preferedSelectionMode == RosterSelectionMode.MultiSelect)
                {
                    _selectedCheck = s => SelectedSlots.IndexOf(s) > -1;
                }
            }

            // Every child row is hidden first, so rows of a different filter's type stay hidden,
            // and only the rows filled below are re-enabled.
            ClearRosterList();
            var prefferedfilter = Filters.First(f => f.Filter == filterMode);
            TransferActionMenu.Init(_characterContainers);
            SetScrollRectSize(prefferedfilter);
            SetColumnHeadersByFilter(prefferedfilter);
            InitRosterSlots(primaryContainer, prefferedfilter);

            // Refresh the roster navigation when initiating, it's the proper place to do it
            NavigationHolder.RefreshInteractableList();
        }

        // Sets the roster depends on given context WITHOUT a primary container
        public void Init(GeoscapeViewContext context, List<GeoTacUnit> units,
            IGeoCharacterContainer mockContainer, GeoRosterFilterMode filterMode,
            RosterSelectionMode preferableSelectionMode = RosterSelectionMode.SingleSelect)
        {
            _context = context;
            _preferedSelectionMode = preferableSelectionMode;
            SelectedSlots = new List<GeoRosterItem>();
            // Cleared because this overload has no containers; the transfer menu is initialised
            // with null and no transfer buttons are updated.
            _characterContainers = null;

            if (_selectedCheck == null)
            {
                if (_preferedSelectionMode == RosterSelectionMode.SingleSelect)
                {
                    _selectedCheck = s => SelectedSlot == s;
                }
                else if (_preferedSelectionMode == RosterSelectionMode.MultiSelect)
                {
                    _selectedCheck = s => SelectedSlots.IndexOf(s) > -1;
                }
            }

            ClearRosterList();
            var prefferedfilter = Filters.First(f => f.Filter == filterMode);
            TransferActionMenu.Init(_characterContainers);
            SetScrollRectSize(prefferedfilter);
            SetColumnHeadersByFilter(prefferedfilter);
            // Unlike the container overload, this one does not refresh NavigationHolder.
            InitRosterSlots(units, mockContainer, prefferedfilter);
        }

        private void InitRosterSlots(IGeoCharacterContainer primaryContainer, GeoRosterFilter filter)
        {
            GeoRosterFilterMode slotItemsMode;
            // Deployment and Aliens reuse only their own row component types; every other filter
            // mode, including Vehicles, uses rows whose RowMode is Soldiers.
            if (filter.Filter == GeoRosterFilterMode.Deployment)
            {
                Slots = RosterList.GetComponentsInChildren<GeoRosterDeploymentItem>(true).OfType<GeoRosterItem>().ToList();
                slotItemsMode = GeoRosterFilterMode.Deployment;
            }
            else if (filter.Filter == GeoRosterFilterMode.Aliens)
            {
                Slots = RosterList.GetComponentsInChildren<GeoRosterAlienContainmentItem>(true).OfType<GeoRosterItem>().ToList();
                slotItemsMode = GeoRosterFilterMode.Aliens;
            }
            else
            {
                Slots = RosterList.GetComponentsInChildren<GeoRosterItem>(true).ToList();
                slotItemsMode = GeoRosterFilterMode.Soldiers;
            }
            Slots = Slots.Where(r => r.RowMode == slotItemsMode).ToList();


            var slotsCount = Slots.Count;
            var rosterIndex = 0;
            // Rows are filled container by container, with rosterIndex as the next free row. With
            // 4 existing rows, A holding 3 characters and B holding 2: for A, 3+0-4 = -1, so
            // nothing is created and rows 0 to 2 are filled. For B, 2+3-4 = 1, so one row is
            // created and rows 3 and 4 are filled. rosterIndex ends at 5.
            for (var i = 0; i < _characterContainers.Count; i++)
            {
                List<GeoCharacter> characters = _characterContainers[i].GetAllCharacters().ToList();
                characters = GetCharactersBasedOnFilter(characters, filter.Filter);
                var characterCount = characters.Count();
                // A negative result means enough rows exist, and the loop below then runs zero
                // times.
                var missingSlotAmount = (characterCount + rosterIndex) - Slots.Count;
                for (var j = 0; j < missingSlotAmount; j++)
                {
                    var slot = UnityEngine.Object.Instantiate(filter.ItemPrefab);
                    // The name is taken before reparenting, so with 5 children already present the
                    // suffix is 5.
                    slot.name = RosterItemPrefab.name + " " + RosterList.transform.childCount;
                    slot.transform.SetParent(RosterList.transform, false);
                    slot.transform.position = new Vector3(slot.transform.position.x, slot.transform.position.y, 0f);
                    // New rows need the same handlers that Awake attaches to the rows already
                    // present.
                    slot.OnSelected += SlotSelectedHandler;
                    slot.OnDoubleClicked += EditSoldierHandler;
                    slot.OnPointerEntered += SlotEnteredHandler;
                    slot.OnPointerExited += SlotExitedHandler;
                    slot.OnRosterTransferButtonClicked += SlotTransferButtonClicked;
                    slot.OnCharacterInformationButtonClicked += SlotCharacterInformationButtonClicked;
                    Slots.Add(slot);
                }
                for (var j = 0; j < characterCount; j++)
                {
                    var slot = Slots[j + rosterIndex];
                    slot.Init(characters.ElementAt(j), _characterContainers[i], _context.ViewerFaction);
                    // Set after Init so the row's Container is always the container that this pass
                    // filled it from.
                    slot.Container = _characterContainers[i];
                }
                rosterIndex += characterCount;
            }

            for (var i = 0; i < Slots.Count; i++)
            {
                GeoRosterItem slot = Slots[i];
                // Only the first rosterIndex rows hold a character from this call; later rows are
                // hidden and forced unselected.
                var activeSlot = i < rosterIndex;
                slot.gameObject.SetActive(activeSlot);

                slot.PrimaryContainer = primaryContainer;
                if (_selectedCheck != null && activeSlot)
                {
                    slot.Selected = _selectedCheck(slot);
                }
                else
                {
                    slot.Selected = false;
                }

                // Check if there is other container that we can transfer to
                // if we don't have anywhere to transfer to just disable it
                if (slot.RowMode == GeoRosterFilterMode.Soldiers)
                {
                    // Counts the other containers that allow a transfer with this row's container.
                    // For example, with containers A and B where B accepts transfers from A, a row
                    // from A gets an interactable button and a visible arrow.
                    var charCount = _characterContainers.Where(
                        (IGeoCharacterContainer c) => c != slot.Container &&
                        c.CanTransferBetweenContainer(slot.Container)).Count();

                    if (charCount > 0)
                    {
                        slot.TransferButton.SetInteractable(true);
                        slot.TransferDisplayArrow.SetActive(true);
                    }
                    else
                    {
                        slot.TransferButton.SetInteractable(false);
                        slot.TransferDisplayArrow.SetActive(false);
                    }
                }
            }
        }

        private void InitRosterSlots(List<GeoTacUnit> units, IGeoCharacterContainer mockContainer, GeoRosterFilter filter)
        {
            GeoRosterFilterMode slotItemsMode;
            if (filter.Filter == GeoRosterFilterMode.Deployment)
            {
                Slots = RosterList.GetComponentsInChildren<GeoRosterDeploymentItem>(true).OfType<GeoRosterItem>().ToList();
                slotItemsMode = GeoRosterFilterMode.Deployment;
            }
            else if (filter.Filter == GeoRosterFilterMode.Aliens)
            {
                Slots = RosterList.GetComponentsInChildren<GeoRosterAlienContainmentItem>(true).OfType<GeoRosterItem>().ToList();
                slotItemsMode = GeoRosterFilterMode.Aliens;
            }
            else
            {
                Slots = RosterList.GetComponentsInChildren<GeoRosterItem>(true).ToList();
                slotItemsMode = GeoRosterFilterMode.Soldiers;
            }
            Slots = Slots.Where(r => r.RowMode == slotItemsMode).ToList();


            // All units share the single mock container, so this is the container loop run once
            // with rosterIndex starting at 0.
            int slotsCount = Slots.Count;
            int rosterIndex = 0;
            var characterCount = units.Count();
            var missingSlotAmount = (characterCount + rosterIndex) - Slots.Count;
            for (var j = 0; j < missingSlotAmount; j++)
            {
                var slot = UnityEngine.Object.Instantiate(filter.ItemPrefab);
                slot.name = RosterItemPrefab.name + " " + RosterList.transform.childCount;
                slot.transform.SetParent(RosterList.transform, false);
                slot.transform.position = new Vector3(slot.transform.position.x, slot.transform.position.y, 0f);
                slot.OnSelected += SlotSelectedHandler;
                slot.OnDoubleClicked += EditSoldierHandler;
                slot.OnPointerEntered += SlotEnteredHandler;
                slot.OnPointerExited += SlotExitedHandler;
                slot.OnRosterTransferButtonClicked += SlotTransferButtonClicked;
                slot.OnCharacterInformationButtonClicked += SlotCharacterInformationButtonClicked;
                Slots.Add(slot);
            }

            for (var j = 0; j < characterCount; j++)
            {
                var slot = Slots[j + rosterIndex];
                slot.Init(units.ElementAt(j), mockContainer);
                slot.Container = mockContainer;
            }
            rosterIndex += characterCount;

            for (var j = 0; j < Slots.Count; j++)
            {
                GeoRosterItem slot = Slots[j];
                var activeSlot = j < rosterIndex;

                slot.gameObject.SetActive(activeSlot);
                // The mock container acts as both Container and PrimaryContainer for every row;
                // transfer buttons are left as they are.
                slot.PrimaryContainer = mockContainer;

                if (_selectedCheck != null && activeSlot)
                {
                    slot.Selected = _selectedCheck(slot);
                }
                else
                {
                    slot.Selected = false;
                }
            }
        }

        // Update a specific slot to opposed refreshing all slots
        // since unnattended slots will screw up
        public void RefreshCharacterNameSlot(GeoCharacter character)
        {
            // Updates only the first row showing this character, then stops.
            foreach (var s in Slots)
            {
                if (s.Character == character)
                {
                    s.UpdateCharacterName();
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the slot as SELECTED from the outside
        /// WITHOUT invoking the slot selected event
        /// </summary>
        /// <param name="slot"></param>
        public void SetSelectSlot(GeoRosterItem slot)
        {
            // Requires a prior Init, since _selectedCheck is still null before then. Every row's
            // visual state is recomputed from the check; under the multi-select check, the visuals
            // follow SelectedSlots, which this method does not change.
            SelectedSlot = slot;
            foreach (var s in Slots)
            {
                s.Selected = _selectedCheck(s);
            }
        }

        /// <summary>
        /// Sets the slot as SELECTED from the outside
        /// WITHOUT invoking the slot selected event
        /// </summary>
        /// <param name="character"></param>
        public void SetSelectSlot(GeoCharacter character)
        {
            // Targets the first row whose Character matches; if no row matches, nothing changes.
            foreach (var s in Slots)
            {
                if (s.Character == character)
                {
                    SetSelectSlot(s);
                    break;
                }
            }
        }

        /// <summary>
        /// Same as the character overload, but matches on the row's tactical unit.
        /// </summary>
        public void SetSelectSlot(GeoTacUnit unit)
        {
            foreach (var s in Slots)
            {
                if (s.GeoTacUnit == unit)
                {
                    SetSelectSlot(s);
                    break;
                }
            }
        }

        private void SlotSelectedHandler(GeoRosterItem slot)
        {
            InventorySound.OnSoldierChanged();

            // Subscribers are notified before the selection state changes, so during the callback
            // SelectedSlot and SelectedSlots still hold the previous selection.
            OnSlotSelected?.Invoke(slot);

            if (_preferedSelectionMode == RosterSelectionMode.SingleSelect)
            {
                SelectedSlot = slot;
            }
            else
            {
                // Multi select toggles the row: clicking a selected row removes it, and clicking
                // any other row adds it.
                var index = SelectedSlots.IndexOf(slot);
                if (index > -1)
                {
                    SelectedSlots.Remove(slot);
                }
                else
                {
                    SelectedSlots.Add(slot);
                }
            }

            // refresh visuals 
            foreach (var s in Slots)
            {
                // Recomputed for all rows, not only the clicked one, so that in single select the
                // previously selected row is cleared.
                s.Selected = _selectedCheck(s);
            }
        }

        private void SlotEnteredHandler(GeoRosterItem slot)
        {
            ItemRollOver.GetComponent<Canvas>().enabled = true;
            _hoverSlot = slot;

            // The rollover is moved onto the hovered row; OnScrollChanged keeps it there while the
            // list scrolls.
            ItemRollOver.position = _hoverSlot.transform.position;

            InventorySound.OnCursorEnter();
        }

        public void OnScrollChanged(Vector2 scroll)
        {
            // Relies on Unity's object truth test, so a destroyed or cleared hover row skips the
            // repositioning.
            if (_hoverSlot)
            {
                ItemRollOver.position = _hoverSlot.transform.position;
            }
        }

        private List<GeoCharacter> GetCharactersBasedOnFilter(List<GeoCharacter> characters, GeoRosterFilterMode filterMode)
        {
            List<GeoCharacter> filteredCharacters = new List<GeoCharacter>();
            // Deployment returns the same list instance unfiltered; Soldiers keeps humans;
            // Vehicles keeps vehicles and mutogs. Any other mode, including Aliens, returns an
            // empty list, so no rows are filled for it.
            if (filterMode == GeoRosterFilterMode.Deployment)
            {
                filteredCharacters = characters;
            }
            else if (filterMode == GeoRosterFilterMode.Soldiers)
            {
                filteredCharacters = characters.Where(c => c.ClassDef.CheckIsHuman()).ToList();
            }
            else if (filterMode == GeoRosterFilterMode.Vehicles)
            {
                filteredCharacters = characters.Where(
                    c => c.ClassDef.CheckIsVehicle() || c.ClassDef.CheckIsMutog()).ToList();
            }

            return filteredCharacters;
        }

        private void SlotExitedHandler(GeoRosterItem slot)
        {
            ItemRollOver.GetComponent<Canvas>().enabled = false;
            _hoverSlot = null;
        }

        private void EditSoldierHandler(GeoRosterItem item)
        {
            // A double-click opens the equip screen for the row's character, pushed on top of the
            // current state stack.
            _context.View.ToEquipSoldierState(item.Character, null, StateStackAction.PushOnTop);
        }

        private void SlotTransferButtonClicked(GeoRosterItem item)
        {
            // The menu is built from the container list given to the last Init, and it raises the
            // transfer event handled below.
            TransferActionMenu.Show(item);
        }

        private void SlotCharacterInformationButtonClicked(GeoRosterItem item)
        {
            OnSlotCharacterInfoButtonClicked?.Invoke(item);
        }

        private void MenuClosedHandler()
        {
            SelectedSlot.Selected = false;
            SelectedSlot = null;
        }

        public bool OnCancelInputHandler()
        {
            // Returns false in every case.
            return false;
        }

        private void OnActionMenuTransferInitiated(GeoRosterItem slot,
            IGeoCharacterContainer sourceContainer, IGeoCharacterContainer destinationContainer)
        {
            OnSlotTransferInitiated?.Invoke(slot, sourceContainer, destinationContainer);
        }

        private void ClearRosterList()
        {
            // Only deactivates rows; none are destroyed, so later Init calls can reuse them.
            foreach (Transform slot in RosterList.transform)
            {
                slot.gameObject.SetActive(false);
            }
        }

        private void SetScrollRectSize(GeoRosterFilter filter)
        {
            RectTransform scrollRectTransform = ScrollController.GetComponent<RectTransform>();
            // Sets the scroll area's bottom offset to the filter's RosterSize and keeps its left
            // offset.
            scrollRectTransform.offsetMin = new Vector2(scrollRectTransform.offsetMin.x, filter.RosterSize);
        }

        private void SetColumnHeadersByFilter(GeoRosterFilter preferedFilter)
        {
            foreach (GeoRosterFilter filter in Filters)
            {
                // All headers are hidden first, so only the chosen filter's headers remain
                // visible.
                filter.ColumnHeadersContainer.gameObject.SetActive(false);
            }
            preferedFilter.ColumnHeadersContainer.SetActive(true);
        }

        private void Reorder()
        {
        }
    }
}
