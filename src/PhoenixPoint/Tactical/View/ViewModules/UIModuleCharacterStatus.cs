/*
 * Fills a tactical character-status panel from a plain CharacterData snapshot. It covers name,
 * class and level, hit, will and action point bars, perception, accuracy and stealth, status
 * icons, armour and equipment slots, body parts, and a combined list of statuses and abilities.
 * Awake must run first, because it wires the close button and builds the five ListControls that
 * SetData clears and refills on every call. Inventory slots report pointer enter and exit back to
 * this module, which shows or hides the shared item tooltip. The public static SetValueBar
 * overloads turn a ValueBarData into a bar state and a label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.View.ViewControllers;
using PhoenixPoint.Tactical.View.ViewControllers.Inventory;
using System;
using System.Linq;

namespace PhoenixPoint.Tactical.View.ViewModules
{
public class UIModuleCharacterStatus : UIModuleBehavior
{
  [Header("Character Info")]
  [LinkableUIAsset]
  public ActorClassIconElement ClassIcon;
  [LinkableUIAsset]
  public Text CharacterName;
  [LinkableUIAsset]
  public Text CharacterLevel;
  [LinkableUIAsset]
  public Text CharacterClass;
  [Header("Character stats")]
  [LinkableUIAsset]
  public ValueBarElement HitPointsBar;
  [LinkableUIAsset]
  public Text HitPointsBarText;
  [LinkableUIAsset]
  public ValueBarElement WillPointsBar;
  [LinkableUIAsset]
  public Text WillPointsBarText;
  [LinkableUIAsset]
  public GameObject ActionPointsGroup;
  [LinkableUIAsset]
  public ValueBarElement ActionPointsBar;
  [LinkableUIAsset]
  public Text ActionPointsBarText;
  [LinkableUIAsset]
  public Text PerceptionText;
  [LinkableUIAsset]
  public Text AccuracyText;
  [LinkableUIAsset]
  public Text StealthText;
  [Header("Status icons")]
  [LinkableUIAsset]
  public Transform StatusesContainer;
  [LinkableUIAsset]
  public CharacterStatusStatusRowController StatusPrototype;
  [Header("Inventory")]
  [LinkableUIAsset]
  public Transform ArmourContainer;
  [LinkableUIAsset]
  public UIInventorySlot ArmourSlotPrototype;
  [LinkableUIAsset]
  public Transform EquipmentContainer;
  [LinkableUIAsset]
  public UIInventorySlot EquipmentSlotPrototype;
  [LinkableUIAsset]
  public UITacItemTooltip InventoryTooltip;
  [Header("Body parts")]
  [LinkableUIAsset]
  public VerticalScrollRectScroller BodyPartsScroller;
  [LinkableUIAsset]
  public Transform BodyPartsContainer;
  [LinkableUIAsset]
  public CharacterStatusBodyPartRowController BodyPartPrototype;
  [Header("Abilities and statuses")]
  [LinkableUIAsset]
  public VerticalScrollRectScroller AbilitiesScroller;
  [LinkableUIAsset]
  public Transform AbilitiesContainer;
  [LinkableUIAsset]
  public CharacterStatusAbilityRowController AbilitiesListStatusPrototype;
  [LinkableUIAsset]
  public CharacterStatusAbilityRowController AbilitiesListAbilityPrototype;
  [LinkableUIAsset]
  public Button CloseButton;
  [Header("Other")]
  [LinkableUIAsset]
  public ClassTagDef AllClassesTag;
  /// <summary>
  /// Each ListControl is built in Awake over one container and the prototype (or prototypes) that
  /// its rows are made from.
  /// </summary>
  private ListControl _statusIconsList;
  private ListControl _armourList;
  private ListControl _equipmentList;
  private ListControl _bodyPartsList;
  private ListControl _abilitiesList;

  /// <summary>
  /// Raised when the close button is clicked; nothing happens if no handler is attached.
  /// </summary>
  public event System.Action OnClose;

  private void Awake()
  {
    this.CloseButton.onClick.AddListener((UnityAction) (() =>
    {
      // Copying the event into a local before the null check means a handler removed between the
      // check and the call cannot lead to invoking null.
      System.Action onClose = this.OnClose;
      if (onClose == null)
        return;
      onClose();
    }));
    this._statusIconsList = new ListControl(this.StatusesContainer, (UnityEngine.Object) this.StatusPrototype);
    this._armourList = new ListControl(this.ArmourContainer, (UnityEngine.Object) this.ArmourSlotPrototype);
    this._equipmentList = new ListControl(this.EquipmentContainer, (UnityEngine.Object) this.EquipmentSlotPrototype);
    this._bodyPartsList = new ListControl(this.BodyPartsContainer, (UnityEngine.Object) this.BodyPartPrototype);
    // Status rows and ability rows share this one list, so it gets both prototypes, and each
    // AddRow call in SetData names which one to use.
    this._abilitiesList = new ListControl(this.AbilitiesContainer, new UnityEngine.Object[] { this.AbilitiesListStatusPrototype, this.AbilitiesListAbilityPrototype });
  }

  /// <summary>
  /// The body-part and ability scrollers are only initialised once this has been given the input
  /// controller.
  /// </summary>
  public void SetInput(InputController input)
  {
    this.BodyPartsScroller.Init(input);
    this.AbilitiesScroller.Init(input);
  }

  public void SetData(UIModuleCharacterStatus.CharacterData data)
  {
    this.ClassIcon.SetClassIcons(data.Class);
    this.CharacterName.text = data.Name;
    // Level 0 is shown as blank text rather than "0".
    this.CharacterLevel.text = data.Level == 0 ? string.Empty : data.Level.ToString();
    // Takes one localized name per class and joins them with a single backslash, so classes A and
    // B show as A\B.
    this.CharacterClass.text = string.Join("\\", data.Class.Select<ViewElementDef, string>((Func<ViewElementDef, string>) (d => d.DisplayName2.Localize())).ToList<string>());
    UIModuleCharacterStatus.SetValueBar(data.HitPoints, this.HitPointsBar, this.HitPointsBarText);
    UIModuleCharacterStatus.SetValueBar(data.WillPoints, this.WillPointsBar, this.WillPointsBarText);
    // An ActionPoints Max of -1 marks a character with no action points to show, so the whole
    // group is hidden instead of drawing an N/A bar.
    if (data.ActionPoints.Max != -1f)
    {
      this.ActionPointsGroup.SetActive(true);
      UIModuleCharacterStatus.SetValueBar(data.ActionPoints, this.ActionPointsBar, this.ActionPointsBarText);
    }
    else
      this.ActionPointsGroup.SetActive(false);
    // Every list is cleared before it is refilled, so a second SetData replaces the rows rather
    // than appending to them.
    this._statusIconsList.Clear();
    foreach (UIModuleCharacterStatus.CharacterData.StatusData status in data.Statuses)
      this._statusIconsList.AddRow<CharacterStatusStatusRowController>().SetData(status);
    // Rounded to the nearest integer, so 17.6 shows as 18.
    this.PerceptionText.text = Mathf.RoundToInt(data.Perception).ToString();
    // The sign comes from Utl.SignString with a 1e-05 tolerance, and the magnitude is rounded on
    // its own, so -12.6 gives that sign prefix followed by 13%.
    this.AccuracyText.text = $"{Base.Utils.Maths.Utl.SignString(data.AccuracyPerc, 1e-05f)}{Mathf.RoundToInt(Mathf.Abs(data.AccuracyPerc))}%";
    this.StealthText.text = $"{Base.Utils.Maths.Utl.SignString(data.StealthPerc, 1e-05f)}{Mathf.RoundToInt(Mathf.Abs(data.StealthPerc))}%";
    this._armourList.Clear();
    foreach (ICommonItem commonItem in data.Armour)
    {
      UIInventorySlot uiInventorySlot = this._armourList.AddRow<UIInventorySlot>();
      uiInventorySlot.Item = commonItem;
      // The handlers are registered through AddUnique rather than a plain add, so the same handler
      // does not stack on a slot.
      uiInventorySlot.OnPointerEnteredHandlers.AddUnique(new UIInventorySlot.InteractHandler(this.SlotEnteredHandler));
      uiInventorySlot.OnPointerExitedHandlers.AddUnique(new UIInventorySlot.InteractHandler(this.SlotExitedHandler));
      // Weapon and armour proficiency is checked against the character's tags, with AllClassesTag
      // passed alongside them.
      uiInventorySlot.RefreshProficiencies(data.Tags, this.AllClassesTag);
    }
    this._equipmentList.Clear();
    foreach (ICommonItem commonItem in data.Equipment)
    {
      UIInventorySlot uiInventorySlot = this._equipmentList.AddRow<UIInventorySlot>();
      uiInventorySlot.Item = commonItem;
      uiInventorySlot.OnPointerEnteredHandlers.AddUnique(new UIInventorySlot.InteractHandler(this.SlotEnteredHandler));
      uiInventorySlot.OnPointerExitedHandlers.AddUnique(new UIInventorySlot.InteractHandler(this.SlotExitedHandler));
      uiInventorySlot.RefreshProficiencies(data.Tags, this.AllClassesTag);
    }
    this._bodyPartsList.Clear();
    foreach (UIModuleCharacterStatus.CharacterData.BodyPartData bodyPart in data.BodyParts)
      this._bodyPartsList.AddRow<CharacterStatusBodyPartRowController>().SetData(bodyPart);
    this._abilitiesList.Clear();
    // Statuses go first in the abilities list and abilities follow, each row made from its own
    // prototype; the same statuses also appear as icons above.
    foreach (UIModuleCharacterStatus.CharacterData.StatusData status in data.Statuses)
      this._abilitiesList.AddRow<CharacterStatusAbilityRowController>((UnityEngine.Object) this.AbilitiesListStatusPrototype).SetData(status);
    foreach (UIModuleCharacterStatus.CharacterData.AbilityData ability in data.Abilities)
      this._abilitiesList.AddRow<CharacterStatusAbilityRowController>((UnityEngine.Object) this.AbilitiesListAbilityPrototype).SetData(ability);
    // Hiding the tooltip last clears any item stats left over from the previous character.
    this.InventoryTooltip.HideStats();
  }

  private void SlotEnteredHandler(UIInventorySlot slot)
  {
    // The item is cast to TacticalItem, so an item of any other type reaches ShowStats as null.
    this.InventoryTooltip.ShowStats((slot.Item as TacticalItem), slot.transform, slot.IsCharacterProfficientWithWeapon);
  }

  private void SlotExitedHandler(UIInventorySlot slot) => this.InventoryTooltip.HideStats();

  /// <summary>
  /// A Max of -1 means there is no value: the bar is drawn full and the label reads N/A.
  /// </summary>
  public static void SetValueBar(
    UIModuleCharacterStatus.CharacterData.ValueBarData data,
    ValueBarElement bar,
    Text text)
  {
    if (data.Max != -1f)
    {
      bar.MaxValue = data.Max;
      bar.LimitValue = data.Limit;
      bar.CurrentValue = data.Current;
      bar.OverchargeValue = data.Overcharge;
      // The predicted value is zeroed so that no pending-change preview carries over from earlier
      // use of the bar.
      bar.PredictedValue = 0.0f;
      bar.UpdateValue(false);
      float limit = data.Limit;
      // When overcharge is above zero, both the shown current and the shown max become the
      // overcharge value.
      float shownCurrent = data.Overcharge > 0.0f ? data.Overcharge : data.Current;
      float shownMax = data.Overcharge > 0.0f ? data.Overcharge : data.Max;
      // The max in brackets appears only when Max exceeds Limit, and every value rounds up: Max
      // 20, Limit 15, Current 12.3 and Overcharge 0 give 13/15 (20), while Max 15 gives 13/15.
      text.text = data.Max <= data.Limit ? $"{Mathf.CeilToInt(shownCurrent)}/{Mathf.CeilToInt(limit)}" : $"{Mathf.CeilToInt(shownCurrent)}/{Mathf.CeilToInt(limit)} ({Mathf.CeilToInt(shownMax)})";
    }
    else
    {
      bar.MaxValue = 1f;
      bar.LimitValue = 1f;
      bar.CurrentValue = 1f;
      bar.OverchargeValue = 0.0f;
      bar.PredictedValue = 0.0f;
      bar.UpdateValue(false);
      text.text = "N/A";
    }
  }

  /// <summary>
  /// This mask-bar variant has no -1 check and sets no limit or overcharge on the bar. Its label
  /// shows current over limit, or over overcharge when that is above zero: Current 7.2, Limit 10
  /// and Overcharge 12 give 8/12.
  /// </summary>
  public static void SetValueBar(
    UIModuleCharacterStatus.CharacterData.ValueBarData data,
    MaskValueBarElement bar,
    Text text)
  {
    bar.MaxValue = data.Max;
    bar.CurrentValue = data.Current;
    bar.PredictedChange = 0.0f;
    bar.UpdateValue();
    float shownLimit = data.Overcharge > 0.0f ? data.Overcharge : data.Limit;
    text.text = $"{Mathf.CeilToInt(data.Current)}/{Mathf.CeilToInt(shownLimit)}";
  }

  /// <summary>
  /// A plain snapshot the caller fills before SetData; its lists are iterated directly, and Class
  /// and each ValueBarData are read without checks.
  /// </summary>
  public class CharacterData
  {
    public string Name;
    /// <summary>
    /// Holds one entry per class; several entries produce the backslash-joined class label.
    /// </summary>
    public ICollection<ViewElementDef> Class;
    public int Level;
    public UIModuleCharacterStatus.CharacterData.ValueBarData HitPoints;
    public UIModuleCharacterStatus.CharacterData.ValueBarData WillPoints;
    public UIModuleCharacterStatus.CharacterData.ValueBarData ActionPoints;
    public List<UIModuleCharacterStatus.CharacterData.StatusData> Statuses;
    public float Perception;
    public float AccuracyPerc;
    public float StealthPerc;
    public List<ICommonItem> Armour;
    public List<ICommonItem> Equipment;
    public List<UIModuleCharacterStatus.CharacterData.BodyPartData> BodyParts;
    public List<UIModuleCharacterStatus.CharacterData.AbilityData> Abilities;
    /// <summary>
    /// Used only to refresh proficiency on the armour and equipment slots.
    /// </summary>
    public GameTagsList Tags;

    public struct StatusData
    {
      public LocalizedTextBind Name;
      public LocalizedTextBind Description;
      public Sprite Icon;
      public Color Color;
      public float Value;
    }

    public struct ValueBarData
    {
      /// <summary>
      /// -1 is the sentinel for no value, and the ValueBarElement overload of SetValueBar checks
      /// for it.
      /// </summary>
      public float Max;
      public float Limit;
      public float Current;
      public float Overcharge;
    }

    public struct BodyPartData
    {
      public LocalizedTextBind Name;
      public bool Disabled;
      public UIModuleCharacterStatus.CharacterData.ValueBarData HitPoints;
      public UIModuleCharacterStatus.CharacterData.ValueBarData Armour;
      public float BleedValue;
      public List<UIModuleCharacterStatus.CharacterData.StatusData> Statuses;
    }

    public struct AbilityData
    {
      public LocalizedTextBind Name;
      public LocalizedTextBind EquipmentName;
      public string LocalizedDescription;
      public Sprite Icon;
    }
  }
}
}
