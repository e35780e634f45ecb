/*
 * Keeps a scrolling list of roster slots for characters from several containers, reusing slot
 * objects already under the module and creating more from RosterItemPrefab as needed. Init orders
 * the containers with the primary one first, sets the selection rule and fills the slots. Every
 * slot, existing or new, reports selection and pointer events to the same three handlers.
 * Selection state lives in _selectedSlot and is pushed to every slot through _selectedCheck.
 * _hoverSlot drives the ItemRollOver highlight, which is shown on pointer enter, follows the slot
 * on scroll and is hidden on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Audio;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
  public class UIModuleGeoRoster : UIModuleBehavior
  {
    [Header("Linkable objects")]
    [LinkableUIAsset]
    public Transform RosterList;
    [LinkableUIAsset]
    public GeoRosterItem RosterItemPrefab;
    [LinkableUIAsset]
    public Transform ItemRollOver;
    [LinkableUIAsset]
    public Button ToPreviousScreenButton;
    [LinkableUIAsset]
    public Button ToEquipSoldierScreenButton;
    [LinkableUIAsset]
    public Button ToGeoscapeScreenButton;
    [LinkableUIAsset]
    public Button CloseButton;
    [LinkableUIAsset]
    public VerticalScrollRectScroller ScrollController;
    private GeoRosterItem _selectedSlot;
    private GeoscapeViewContext _context;
    private GeoRosterItem _hoverSlot;
    private List<IGeoCharacterContainer> _characterContainers;
    public bool AllowDoubleClick = true;
    private UIModuleGeoRoster.ModuleMode _mode;
    /// <summary>
    /// Decides for each slot whether it shows as selected. When Init is given none, it defaults to
    /// comparing the slot with _selectedSlot.
    /// </summary>
    private Predicate<GeoRosterItem> _selectedCheck;

    public Action<GeoRosterItem> OnSlotSelected;

    private InventorySound InventorySound => this.GetComponent<InventorySound>();

    /// <summary>
    /// Wires the slots that exist in the hierarchy at load time; slots created later are wired in
    /// InitRosterSlots instead.
    /// </summary>
    private void Awake()
    {
      foreach (GeoRosterItem slot in GetComponentsInChildren<GeoRosterItem>(true))
      {
        slot.OnSelected += SlotSelectedHandler;
        slot.OnPointerEntered += SlotEnteredHandler;
        slot.OnPointerExited += SlotExitedHandler;
      }
    }

    private void OnEnable() => ItemRollOver.GetComponent<Canvas>().enabled = false;

    public List<GeoRosterItem> Slots { get; private set; } = new List<GeoRosterItem>();

    public void Init(
      GeoscapeViewContext context,
      List<IGeoCharacterContainer> characterContainers,
      IGeoCharacterContainer primaryContainer,
      UIModuleGeoRoster.ModuleMode mode = UIModuleGeoRoster.ModuleMode.Standalone,
      Predicate<GeoCharacter> filter = null,
      Predicate<GeoRosterItem> selectedCheck = null)
    {
      _context = context;
      if (primaryContainer != null)
      {
        // The primary container goes first so its characters fill the top slots. For example,
        // containers [A, B, C] with primary B become [B, A, C].
        List<IGeoCharacterContainer> orderedContainers = new List<IGeoCharacterContainer>()
        {
          primaryContainer
        };
        orderedContainers.AddRange(characterContainers.Where(c => c != primaryContainer));
        this._characterContainers = orderedContainers;
      }
      else
        this._characterContainers = characterContainers;
      _selectedCheck = selectedCheck;
      if (_selectedCheck == null)
        _selectedCheck = s => _selectedSlot == s;
      InitRosterSlots(primaryContainer, filter);
      // Mode and AllowDoubleClick are set after the slots are filled. Only PhoenixBase mode turns
      // double click off.
      _mode = mode;
      AllowDoubleClick = mode != UIModuleGeoRoster.ModuleMode.PhoenixBase;
    }

    private void InitRosterSlots(
      IGeoCharacterContainer primaryContainer,
      Predicate<GeoCharacter> filter = null)
    {
      // filledSlots counts slots already filled by earlier containers; missingSlots is how many
      // new slots are needed, e.g. 5 filled, 4 more characters, 7 slots gives 2 new ones.
      Slots = GetComponentsInChildren<GeoRosterItem>(true).ToList<GeoRosterItem>();
      int filledSlots = 0;
      for (int containerIndex = 0; containerIndex < _characterContainers.Count; ++containerIndex)
      {
        IEnumerable<GeoCharacter> allCharacters = _characterContainers[containerIndex].GetAllCharacters();
        if (filter != null)
          allCharacters = allCharacters.Where(c => filter(c));
        int characterCount = allCharacters.Count<GeoCharacter>();
        // A zero or negative result creates nothing. For example, 7 slots, 0 filled and 3
        // characters gives -4, so no slot is made.
        int missingSlots = characterCount + filledSlots - Slots.Count;
        for (int index2 = 0; index2 < missingSlots; ++index2)
        {
          GeoRosterItem newSlot = UnityEngine.Object.Instantiate(RosterItemPrefab);
          // The name uses the child count from before this slot is parented, so successive new
          // slots get successive numbers.
          newSlot.name = RosterItemPrefab.name + " " + RosterList.transform.childCount;
          newSlot.transform.SetParent(RosterList.transform, false);
          newSlot.transform.position = new Vector3(newSlot.transform.position.x, newSlot.transform.position.y, 0.0f);
          newSlot.OnSelected += SlotSelectedHandler;
          newSlot.OnPointerEntered += SlotEnteredHandler;
          newSlot.OnPointerExited += SlotExitedHandler;
          Slots.Add(newSlot);
        }
        // ElementAt walks the filtered sequence from its start for each index, and the filter runs
        // again on every walk.
        for (int characterIndex = 0; characterIndex < characterCount; ++characterIndex)
          Slots[characterIndex + filledSlots].Init(allCharacters.ElementAt<GeoCharacter>(characterIndex), _characterContainers[containerIndex], _context.ViewerFaction);
        filledSlots += characterCount;
      }
      // Slots past filledSlots are left over from larger earlier lists or from the hierarchy; they
      // are hidden and deselected. Filled slots take their selected state from _selectedCheck.
      for (int index = 0; index < Slots.Count; ++index)
      {
        GeoRosterItem slot = Slots[index];
        bool filled = index < filledSlots;
        slot.PrimaryContainer = primaryContainer;
        if (_selectedCheck != null && filled)
          slot.Selected = _selectedCheck(slot);
        else
          slot.Selected = false;
        slot.gameObject.SetActive(filled);
      }
    }

    public void SetSelectSlot(GeoRosterItem slot)
    {
      _selectedSlot = slot;
      foreach (GeoRosterItem rosterSlot in Slots)
        rosterSlot.Selected = _selectedCheck(rosterSlot);
    }

    public void SetSelectSlot(GeoCharacter character)
    {
      foreach (GeoRosterItem slot in Slots)
      {
        if (slot.Character == character)
        {
          SetSelectSlot(slot);
          break;
        }
      }
    }

    /// <summary>
    /// OnSlotSelected subscribers run while _selectedSlot still holds the previous slot. Only
    /// afterwards is the new slot stored and every slot's Selected flag recomputed.
    /// </summary>
    private void SlotSelectedHandler(GeoRosterItem slot)
    {
      InventorySound.OnSoldierChanged();
      Action<GeoRosterItem> onSlotSelected = OnSlotSelected;
      if (onSlotSelected != null)
        onSlotSelected(slot);
      _selectedSlot = slot;
      foreach (GeoRosterItem rosterSlot in Slots)
        rosterSlot.Selected = _selectedCheck(rosterSlot);
    }

    private void SlotEnteredHandler(GeoRosterItem slot)
    {
      ItemRollOver.GetComponent<Canvas>().enabled = true;
      _hoverSlot = slot;
      ItemRollOver.position = _hoverSlot.transform.position;
      InventorySound.OnCursorEnter();
    }

    /// <summary>
    /// The highlight is placed at the slot's position, so after a scroll it is moved again to stay
    /// over the hovered slot.
    /// </summary>
    public void OnScrollChanged(Vector2 scroll)
    {
      if (_hoverSlot == null)
        return;
      ItemRollOver.position = _hoverSlot.transform.position;
    }

    private void SlotExitedHandler(GeoRosterItem slot)
    {
      ItemRollOver.GetComponent<Canvas>().enabled = false;
      _hoverSlot = null;
    }

    private void MenuClosedHandler()
    {
      _selectedSlot.Selected = false;
      _selectedSlot = null;
    }

    public bool OnCancelInputHandler() => false;

    private void Reorder()
    {
    }

    public enum ModuleMode
    {
      Standalone,
      PhoenixBase,
    }
  }
}
