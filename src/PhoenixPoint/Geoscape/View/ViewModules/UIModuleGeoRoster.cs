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
  /// <summary>
  /// Character roster list; slots are reused across Init calls and only grown, never destroyed.
  /// </summary>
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
    private Predicate<GeoRosterItem> _selectedCheck;

    public Action<GeoRosterItem> OnSlotSelected;

    private InventorySound InventorySound => this.GetComponent<InventorySound>();

    private void Awake()
    {
      // Slots already present in the hierarchy are wired here; slots created later are wired in
      // InitRosterSlots, so each slot is subscribed once.
      foreach (GeoRosterItem componentsInChild in GetComponentsInChildren<GeoRosterItem>(true))
      {
        componentsInChild.OnSelected += SlotSelectedHandler;
        componentsInChild.OnPointerEntered += SlotEnteredHandler;
        componentsInChild.OnPointerExited += SlotExitedHandler;
      }
    }

    /// <summary>
    /// Hover roll-over starts hidden whenever the module becomes visible.
    /// </summary>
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
      // The primary container is moved to the front so its characters take the first slots; it is
      // excluded from the rest to avoid listing it twice.
      if (primaryContainer != null)
      {
        List<IGeoCharacterContainer> geoCharacterContainerList = new List<IGeoCharacterContainer>()
        {
          primaryContainer
        };
        geoCharacterContainerList.AddRange(characterContainers.Where(c => c != primaryContainer));
        this._characterContainers = geoCharacterContainerList;
      }
      else
        this._characterContainers = characterContainers;
      _selectedCheck = selectedCheck;
      // Default selection is a single slot matched by reference.
      if (_selectedCheck == null)
        _selectedCheck = s => _selectedSlot == s;
      InitRosterSlots(primaryContainer, filter);
      _mode = mode;
      // Double click is turned off only in PhoenixBase mode.
      AllowDoubleClick = mode != UIModuleGeoRoster.ModuleMode.PhoenixBase;
    }

    private void InitRosterSlots(
      IGeoCharacterContainer primaryContainer,
      Predicate<GeoCharacter> filter = null)
    {
      // num1 counts slots already filled by earlier containers; num3 is how many new slots are
      // needed, e.g. 5 filled, 4 more characters, 7 slots gives 2 new ones.
      Slots = GetComponentsInChildren<GeoRosterItem>(true).ToList<GeoRosterItem>();
      int num1 = 0;
      for (int index1 = 0; index1 < _characterContainers.Count; ++index1)
      {
        IEnumerable<GeoCharacter> allCharacters = _characterContainers[index1].GetAllCharacters();
        if (filter != null)
          allCharacters = allCharacters.Where(c => filter(c));
        int num2 = allCharacters.Count<GeoCharacter>();
        int num3 = num2 + num1 - Slots.Count;
        for (int index2 = 0; index2 < num3; ++index2)
        {
          GeoRosterItem instance = UnityEngine.Object.Instantiate(RosterItemPrefab);
          instance.name = RosterItemPrefab.name + " " + RosterList.transform.childCount;
          instance.transform.SetParent(RosterList.transform, false);
          // Z is forced to 0 so the instantiated slot sits on the list's plane.
          instance.transform.position = new Vector3(instance.transform.position.x, instance.transform.position.y, 0.0f);
          instance.OnSelected += SlotSelectedHandler;
          instance.OnPointerEntered += SlotEnteredHandler;
          instance.OnPointerExited += SlotExitedHandler;
          Slots.Add(instance);
        }
        for (int index3 = 0; index3 < num2; ++index3)
          Slots[index3 + num1].Init(allCharacters.ElementAt<GeoCharacter>(index3), _characterContainers[index1], _context.ViewerFaction);
        num1 += num2;
      }
      for (int index = 0; index < Slots.Count; ++index)
      {
        GeoRosterItem slot = Slots[index];
        // Slots beyond the filled count are hidden and deselected but kept for later reuse.
        bool flag = index < num1;
        slot.PrimaryContainer = primaryContainer;
        if (_selectedCheck != null && flag)
          slot.Selected = _selectedCheck(slot);
        else
          slot.Selected = false;
        slot.gameObject.SetActive(flag);
      }
    }

    public void SetSelectSlot(GeoRosterItem slot)
    {
      _selectedSlot = slot;
      foreach (GeoRosterItem slot1 in Slots)
        slot1.Selected = _selectedCheck(slot1);
    }

    /// <summary>
    /// Does nothing if no slot shows the character.
    /// </summary>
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

    private void SlotSelectedHandler(GeoRosterItem slot)
    {
      // Listeners run before _selectedSlot changes, so they still see the previous selection
      // through the module.
      InventorySound.OnSoldierChanged();
      Action<GeoRosterItem> onSlotSelected = OnSlotSelected;
      if (onSlotSelected != null)
        onSlotSelected(slot);
      _selectedSlot = slot;
      foreach (GeoRosterItem slot1 in Slots)
        slot1.Selected = _selectedCheck(slot1);
    }

    private void SlotEnteredHandler(GeoRosterItem slot)
    {
      ItemRollOver.GetComponent<Canvas>().enabled = true;
      _hoverSlot = slot;
      ItemRollOver.position = _hoverSlot.transform.position;
      InventorySound.OnCursorEnter();
    }

    /// <summary>
    /// Keeps the roll-over attached to the hovered slot while the list scrolls.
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
