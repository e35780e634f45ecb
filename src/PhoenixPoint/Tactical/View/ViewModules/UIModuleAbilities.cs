/*
 * Builds and refreshes the tactical ability button bars for one actor. Awake creates a fixed pool
 * of bar buttons, AbilitiesBarMaxElements per bar object, plus one inventory button, so it must
 * run before any other method here. SetAbilities filters and orders the actor's abilities and
 * passes them to SetAbilites, which spreads them over the bars and configures each button through
 * UpdateButton. A button click raises OnAbilitySelected and a bar button hover raises
 * OnAbilityHover; the cycle and select methods choose abilities by invoking those same click
 * events. The inventory button is leashed to an object tracker once a leash transform and a
 * tactical level both exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities.Abilities;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
  public class UIModuleAbilities : UIModuleBehavior
  {
    /// <summary>
    /// Pooled buttons per bar, and also the stride used when mapping an ability to a pool index;
    /// with the default 14 and two bars the pool holds 28 buttons.
    /// </summary>
    public int AbilitiesBarMaxElements = 14;
    [Header("Linkable objects")]
    [LinkableUIAsset]
    public GameObject[] AbilitiesBars;
    [LinkableUIAsset]
    public GameObject DpadLeftIcon;
    [LinkableUIAsset]
    public GameObject DpadRightIcon;
    [LinkableUIAsset]
    public GameObject KbmLeftIcon;
    [LinkableUIAsset]
    public GameObject KbmRightIcon;
    [LinkableUIAsset]
    public GameObject RtButton;
    [LinkableUIAsset]
    public GameObject AbilityButtonPrefab;
    [LinkableUIAsset]
    public GameObject InventoryAbilityButtonPrefab;
    [LinkableUIAsset]
    public RectTransform InventoryAbilityContainer;
    /// <summary>
    /// Compared by reference in UpdateButton to decide which button is drawn pressed.
    /// </summary>
    public TacticalAbility SelectedAbility;
    /// <summary>
    /// Definitions whose abilities are shown only while enabled; SetAbilities drops a matching
    /// ability when it is disabled.
    /// </summary>
    public List<TacticalAbilityDef> VisibleAbilitiesWhenEnabled;
    /// <summary>
    /// Equipment ability list from the previous SetAbilities call, used to find abilities that
    /// newly appeared.
    /// </summary>
    private List<TacticalAbility> _lastEquipmentAbilitiesState;
    /// <summary>
    /// Rebuilt on each SetAbilities call with the equipment abilities absent from the previous
    /// call's list.
    /// </summary>
    private List<TacticalAbility> _newEquipmentAbilitiesOnes;
    /// <summary>
    /// Flat pool in bar order: bar b owns indices from b * AbilitiesBarMaxElements up to the next
    /// bar's start.
    /// </summary>
    private List<AbilityButtonController> _abilitiesBar;
    /// <summary>
    /// Set once the inventory tracker setup has run, so the tracker is registered at most once.
    /// </summary>
    private bool _inventoryButtonAttachedToTrackerController;
    private AbilityButtonController _inventoryAbilityButton;
    private RectTransform _inventoryLeashTransform;

    public event Action<TacticalAbility> OnAbilitySelected;

    public event Action<TacticalAbility, bool> OnAbilityHover;

    /// <summary>
    /// Setting this tries to leash the inventory button at once; if the level or button is not
    /// ready, SetAbilites tries again whenever it shows an inventory ability.
    /// </summary>
    public RectTransform InventoryLeashTransform
    {
      get => this._inventoryLeashTransform;
      set
      {
        this._inventoryLeashTransform = value;
        this.SetInventoryButtonLeash();
      }
    }

    public void Awake()
    {
      this._abilitiesBar = new List<AbilityButtonController>();
      foreach (GameObject abilitiesBar in this.AbilitiesBars)
      {
        // Children with a LayoutElement are kept as the bar's background pieces that SetAbilites
        // toggles; every other child is removed.
        foreach (Component child in abilitiesBar.transform)
        {
          if ((UnityEngine.Object) child.GetComponent<LayoutElement>() == (UnityEngine.Object) null)
            UnityEngine.Object.Destroy((UnityEngine.Object) child.gameObject);
        }
        // Buttons are appended bar by bar, which the index mapping in SetAbilites depends on.
        for (int index = 0; index < this.AbilitiesBarMaxElements; ++index)
        {
          AbilityButtonController abilityButton = UnityEngine.Object.Instantiate<GameObject>(this.AbilityButtonPrefab, abilitiesBar.transform).GetComponent<AbilityButtonController>();
          this._abilitiesBar.Add(abilityButton);
        }
      }
      // Only bar buttons forward hover events; the inventory button is not subscribed here.
      foreach (AbilityButtonController abilityButtonController in this._abilitiesBar)
        abilityButtonController.OnAbilityButtonHover += new Action<Ability, bool>(this.OnAbilityButtonHoverHandler);
      this._lastEquipmentAbilitiesState = new List<TacticalAbility>();
      foreach (Component child in (Transform) this.InventoryAbilityContainer)
        UnityEngine.Object.Destroy((UnityEngine.Object) child.gameObject);
      this._inventoryAbilityButton = UnityEngine.Object.Instantiate<GameObject>(this.InventoryAbilityButtonPrefab, (Transform) this.InventoryAbilityContainer).GetComponent<AbilityButtonController>();
    }

        public void SetAbilities(TacticalActor actor, InputController input)
        {
            // Clears pressed state and ability references on every pooled button first, so hidden
            // buttons keep no reference to an earlier actor's abilities.
            this.ResetAbilitiesButtons();
            // Only abilities whose definition is active and that report ShouldDisplay are
            // considered; they are then split by whether they have an equipment tag requirement.
            IEnumerable<TacticalAbility> displayedAbilities = (actor.GetAbilities<TacticalAbility>().Where<TacticalAbility>((Func<TacticalAbility, bool>)(a => { return a.TacticalAbilityDef.Active && a.ShouldDisplay; })));
            IEnumerable<TacticalAbility> taggedAbilities = displayedAbilities.Where<TacticalAbility>((Func<TacticalAbility, bool>)(a => a.HasEquipmentTagsRequirement));
            IEnumerable<TacticalAbility> untaggedAbilities = displayedAbilities.Where<TacticalAbility>((Func<TacticalAbility, bool>)(a => !a.HasEquipmentTagsRequirement));
            // Character abilities are untagged ones sourced from the actor itself, from a
            // body-part item that is not Equipment, or from a status.
            List<TacticalAbility> characterAbilities = untaggedAbilities.Where<TacticalAbility>((Func<TacticalAbility, bool>)(a => a.Source is TacticalActor || (a.Source is TacticalItem && !(a.Source is Equipment) && ((TacticalItem)a.Source).IsBodyPart) || a.Source is TacStatus)).ToList<TacticalAbility>();
            // Untagged abilities usable on non-selected equipment join the character group; the
            // Contains check keeps one already added from appearing twice.
            characterAbilities.AddRange(untaggedAbilities.Where<TacticalAbility>((Func<TacticalAbility, bool>)(a => a.UsableOnNonSelectedEquipment && !characterAbilities.Contains(a))));
            // Ascending order: a DisplayPriority of 1 comes before 5.
            characterAbilities.Sort((Comparison<TacticalAbility>)((x, y) => x.DisplayPriority - y.DisplayPriority));
            // Equipment abilities come from the selected equipment, excluding ones that belong to
            // the character group or that are incompatible with the actor; no-valid-target states
            // are ignored in that check.
            List<TacticalAbility> equipmentAbilities = untaggedAbilities.Where<TacticalAbility>((Func<TacticalAbility, bool>)(a => a.Source == (object)actor.Equipments.SelectedEquipment && !a.UsableOnNonSelectedEquipment && a.GetDisabledState(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter) != AbilityDisabledState.IncompatibleWithActor)).ToList<TacticalAbility>();
            // Tagged abilities are shown only while some equipment is selected.
            if (actor.Equipments.SelectedEquipment != null)
                equipmentAbilities.AddRange((IEnumerable<TacticalAbility>)taggedAbilities);
            // Descending order, the reverse of the character group: a DisplayPriority of 5 comes
            // before 1.
            equipmentAbilities.Sort((Comparison<TacticalAbility>)((x, y) => y.DisplayPriority - x.DisplayPriority));
            this._newEquipmentAbilitiesOnes = new List<TacticalAbility>();
            using (List<TacticalAbility>.Enumerator enumerator = equipmentAbilities.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TacticalAbility current = enumerator.Current;
                    if (!this._lastEquipmentAbilitiesState.Contains(current))
                        this._newEquipmentAbilitiesOnes.Add(current);
                }
            }
            // Kept for comparison on the next call.
            this._lastEquipmentAbilitiesState = equipmentAbilities;
            // Character abilities come first; Distinct drops any later duplicate, so an ability in
            // both groups keeps its character position.
            List<TacticalAbility> allAbilities = characterAbilities.ToList<TacticalAbility>().Concat<TacticalAbility>((IEnumerable<TacticalAbility>)equipmentAbilities).Distinct<TacticalAbility>().ToList<TacticalAbility>();

            using (List<TacticalAbilityDef>.Enumerator enumerator = this.VisibleAbilitiesWhenEnabled.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TacticalAbilityDef abilityDef = enumerator.Current;
                    // Find returns only the first ability with this definition.
                    TacticalAbility matchingAbility = allAbilities.Find((Predicate<TacticalAbility>)(a => a.TacticalAbilityDef == (UnityEngine.Object)abilityDef));
                    // IsEnabled is called with no filter, so every disabled state counts here.
                    if (matchingAbility != null && !matchingAbility.IsEnabled(null))
                        allAbilities.Remove(matchingAbility);
                }
            }

            this.SetAbilites(actor, allAbilities, input,1);
        }

    /// <summary>
    /// The first InventoryAbility goes to the dedicated inventory button; the rest fill the bars.
    /// Example with 14 per bar, two bars and 20 bar abilities: shownCount is 20, barCount is
    /// ceil(20/14) = 2 and stepSize is ceil(20/2) = 10, so abilities 0 to 9 take buttons 0 to 9 and
    /// abilities 10 to 19 map to 1*14+0 through 1*14+9, buttons 14 to 23. With 9 abilities,
    /// stepSize stays 14 and buttons 0 to 8 are used. With no bar abilities, no loop body runs.
    /// </summary>
    public void SetAbilites(TacticalActor actor, List<TacticalAbility> allAbilities, InputController input, int startHotkeyIndex)
    {
      InventoryAbility inventoryAbility = allAbilities.OfType<InventoryAbility>().FirstOrDefault<InventoryAbility>();
      List<TacticalAbility> barAbilities = allAbilities.Where<TacticalAbility>((Func<TacticalAbility, bool>) (x => !(x is InventoryAbility))).ToList<TacticalAbility>();
      // All backgrounds are hidden, then only the bars in use are shown again.
      foreach (GameObject abilitiesBar in this.AbilitiesBars)
      {
        foreach (LayoutElement backgroundElement in this.GetAbilitiesBarBackgroundElements(abilitiesBar))
          backgroundElement.gameObject.SetActive(false);
      }
      // Abilities beyond the pool size are not shown.
      int shownCount = Math.Min(this._abilitiesBar.Count, barAbilities.Count);
      int barCount = Mathf.CeilToInt((float) shownCount / this.AbilitiesBarMaxElements);
      for (int index = 0; index < barCount; ++index)
      {
        foreach (LayoutElement backgroundElement in this.GetAbilitiesBarBackgroundElements(this.AbilitiesBars[index]))
          backgroundElement.gameObject.SetActive(true);
      }
      int stepSize = this.AbilitiesBarMaxElements;
      if (shownCount > stepSize)
        stepSize = Mathf.CeilToInt((float) shownCount / barCount);
      // Every button is hidden first; the cycle methods treat only active buttons as visible.
      foreach (MonoBehaviour monoBehaviour in this._abilitiesBar)
        monoBehaviour.gameObject.SetActive(false);
      for (int index = 0; index < shownCount; ++index)
      {
        int buttonIndex = index / stepSize * this.AbilitiesBarMaxElements + index % stepSize;
        AbilityButtonController abilityButton = this._abilitiesBar[buttonIndex];
        abilityButton.gameObject.SetActive(true);
        abilityButton.FlashTween.enabled = barAbilities[index].TacticalAbilityDef.ViewElementDef.ShouldFlash;
        // The hotkey is looked up by the ability's view element name.
        string keyForAbility = input.GetKeyForAbility(barAbilities[index].TacticalAbilityDef.ViewElementDef.Name);
        this.UpdateButton(actor, abilityButton, barAbilities[index], keyForAbility);
        if (input.InputType == InputType.KeyboardMouse)
          abilityButton.ShowKeyboardHotkeys();
        else
          abilityButton.ShowGamepadHotkeys();
      }
      // Hidden unless the actor has an inventory ability.
      this._inventoryAbilityButton.gameObject.SetActive(false);
      if (inventoryAbility != null)
      {
        this._inventoryAbilityButton.gameObject.SetActive(true);
        string keyForAbility = input.GetKeyForAbility(inventoryAbility.TacticalAbilityDef.ViewElementDef.Name);
        this.UpdateButton(actor, this._inventoryAbilityButton, (TacticalAbility) inventoryAbility, keyForAbility);
        if (input.InputType == InputType.KeyboardMouse)
          this._inventoryAbilityButton.ShowKeyboardHotkeys();
        else
          this._inventoryAbilityButton.ShowGamepadHotkeys();
        // Retries the tracker setup, which may not have been possible when the leash transform was
        // set.
        this.SetInventoryButtonLeash();
      }
    }

    private void SetInventoryButtonLeash()
    {
      // Returns early if setup already ran, no leash transform is set, or Awake has not yet
      // created the inventory button.
      if (this._inventoryButtonAttachedToTrackerController || ((UnityEngine.Object) this.InventoryLeashTransform == (UnityEngine.Object) null || (UnityEngine.Object) this._inventoryAbilityButton == (UnityEngine.Object) null))
        return;
      TacticalLevelController levelController = ((Component) Base.Core.GameUtl.CurrentLevel())?.GetComponent<TacticalLevelController>();
      // Without a tactical level the flag stays false, so a later call retries.
      if ((UnityEngine.Object) levelController == (UnityEngine.Object) null)
        return;
      // The flag is set even when the container has no UIObjectTracker, so setup is not retried in
      // that case.
      this._inventoryButtonAttachedToTrackerController = true;
      UIObjectTracker tracker = ((Component) this.InventoryAbilityContainer).GetComponent<UIObjectTracker>();
      if ((UnityEngine.Object) tracker != (UnityEngine.Object) null)
      {
        UIObjectTrackersController trackersController = ((Component) levelController).GetComponent<UIObjectTrackersController>();
        tracker.LeashToTransform = this.InventoryLeashTransform;
        // A leash strength of 1 pulls the tracker fully to the leash transform's position.
        tracker.LeashStrength = 1f;
        trackersController.AddTracker(tracker);
      }
      this._inventoryButtonAttachedToTrackerController = true;
    }

    /// <summary>
    /// Reset applies to all pooled buttons, shown or not, and to the inventory button.
    /// </summary>
    private void ResetAbilitiesButtons()
    {
      foreach (AbilityButtonController abilityButtonController in this._abilitiesBar)
      {
        abilityButtonController.IsAbilityActive = false;
        abilityButtonController.IsPressedButton = false;
        abilityButtonController.Ability = (Ability) null;
      }
      this._inventoryAbilityButton.IsAbilityActive = false;
      this._inventoryAbilityButton.IsPressedButton = false;
      this._inventoryAbilityButton.Ability = (Ability) null;
    }

    /// <summary>
    /// Moves to the next visible bar button after the pressed one by invoking its click, which
    /// raises OnAbilitySelected. Visible buttons keep pool order, so the first bar's buttons
    /// precede the second's. With none pressed nothing happens. If several are pressed, the last
    /// one found counts.
    /// </summary>
    public void CycleNextAbility()
    {
      AbilityButtonController[] visibleButtons = (this._abilitiesBar.Where<AbilityButtonController>((Func<AbilityButtonController, bool>) (a => ((Component) a).gameObject.activeSelf))).ToArray<AbilityButtonController>();
      AbilityButtonController pressedButton = (AbilityButtonController) null;
      foreach (AbilityButtonController abilityButton in visibleButtons)
      {
        if (abilityButton.IsPressedButton)
          pressedButton = abilityButton;
      }
      if ((UnityEngine.Object) pressedButton == (UnityEngine.Object) null)
        return;
      int index = Array.IndexOf<AbilityButtonController>(visibleButtons, pressedButton);
      // From the last visible button it wraps to the first: with three visible and index 2
      // pressed, button 0 is clicked.
      if (index == visibleButtons.Length - 1)
      {
        if (visibleButtons.Length != 0)
          ((UnityEvent) visibleButtons[0].Button.BaseButton.onClick)?.Invoke();
        else
          ((UnityEvent) visibleButtons[0].Button.BaseButton.onClick)?.Invoke();
      }
      else
      {
        // For other positions, Global.IncRotate gives the next index.
        int nextIndex = Global.IncRotate(index, visibleButtons.Length);
        ((UnityEvent) visibleButtons[nextIndex].Button.BaseButton.onClick)?.Invoke();
      }
    }

    /// <summary>
    /// Mirror of CycleNextAbility: moves to the previous visible button, wrapping from the first to
    /// the last.
    /// </summary>
    public void CyclePrevAbility()
    {
      AbilityButtonController[] visibleButtons = (this._abilitiesBar.Where<AbilityButtonController>((Func<AbilityButtonController, bool>) (a => ((Component) a).gameObject.activeSelf))).ToArray<AbilityButtonController>();
      AbilityButtonController pressedButton = (AbilityButtonController) null;
      foreach (AbilityButtonController abilityButton in visibleButtons)
      {
        if (abilityButton.IsPressedButton)
          pressedButton = abilityButton;
      }
      if ((UnityEngine.Object) pressedButton == (UnityEngine.Object) null)
        return;
      int index = Array.IndexOf<AbilityButtonController>(visibleButtons, pressedButton);
      // With three visible and index 0 pressed, button 2 is clicked.
      if (index == 0)
      {
        if (visibleButtons.Length != 0)
          ((UnityEvent) visibleButtons[visibleButtons.Length - 1].Button.BaseButton.onClick)?.Invoke();
        else
          ((UnityEvent) visibleButtons[visibleButtons.Length - 1].Button.BaseButton.onClick)?.Invoke();
      }
      else
      {
        int prevIndex = Global.DecRotate(index, visibleButtons.Length);
        ((UnityEvent) visibleButtons[prevIndex].Button.BaseButton.onClick)?.Invoke();
      }
    }

    /// <summary>
    /// Clicks the first pool button, scanning from the start when the flag is true and from the end
    /// otherwise, that has IsAbilityActive set and an interactable Button. Hidden buttons are
    /// included in the scan. If none match, nothing is clicked.
    /// </summary>
    public void SelectFirstAvailableAbility(bool selectMostLeftAbility)
    {
      if (selectMostLeftAbility)
      {
        using (List<AbilityButtonController>.Enumerator enumerator = this._abilitiesBar.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            AbilityButtonController current = enumerator.Current;
            if (current.IsAbilityActive && current.Button.IsInteractable())
            {
              ((UnityEvent) current.Button.BaseButton.onClick)?.Invoke();
              break;
            }
          }
        }
      }
      else
      {
        for (int index = this._abilitiesBar.Count<AbilityButtonController>() - 1; index >= 0; --index)
        {
          if (this._abilitiesBar[index].IsAbilityActive && this._abilitiesBar[index].Button.IsInteractable())
          {
            ((UnityEvent) this._abilitiesBar[index].Button.BaseButton.onClick)?.Invoke();
            break;
          }
        }
      }
    }

    /// <summary>
    /// Switches hotkey display on the bar buttons only; the inventory button is not updated here,
    /// and other input types change nothing.
    /// </summary>
    public void SwitchModuleInterface(InputType inputType)
    {
      switch (inputType)
      {
        case InputType.KeyboardMouse:
          foreach (AbilityButtonController abilityButtonController in this._abilitiesBar)
            abilityButtonController.ShowKeyboardHotkeys();
          break;
        case InputType.Joystick:
          foreach (AbilityButtonController abilityButtonController in this._abilitiesBar)
            abilityButtonController.ShowGamepadHotkeys();
          break;
      }
    }

    /// <summary>
    /// With gamepad hints enabled, either the RT button or the two d-pad icons show, never both,
    /// and the keyboard icons hide. Disabled, all gamepad icons hide and the keyboard icons show
    /// only when showRtButton is false.
    /// </summary>
    public void ShowGamepadHints(bool enabled, bool showRtButton = true)
    {
      if (enabled)
      {
        this.RtButton.SetActive(showRtButton);
        this.DpadLeftIcon.SetActive(!showRtButton);
        this.DpadRightIcon.SetActive(!showRtButton);
        this.KbmLeftIcon.SetActive(false);
        this.KbmRightIcon.SetActive(false);
      }
      else
      {
        this.RtButton.SetActive(false);
        this.DpadLeftIcon.SetActive(false);
        this.DpadRightIcon.SetActive(false);
        if (showRtButton)
        {
          this.KbmLeftIcon.SetActive(false);
          this.KbmRightIcon.SetActive(false);
        }
        else
        {
          this.KbmLeftIcon.SetActive(true);
          this.KbmRightIcon.SetActive(true);
        }
      }
    }

    /// <summary>
    /// Lazy iterator over the bar's direct children that carry a LayoutElement; it is re-evaluated
    /// on each enumeration.
    /// </summary>
    private IEnumerable<LayoutElement> GetAbilitiesBarBackgroundElements(GameObject abilitiesBar)
    {
      foreach (Transform child in abilitiesBar.transform)
      {
        LayoutElement layoutElement = child.GetComponent<LayoutElement>();
        if ((UnityEngine.Object) layoutElement != (UnityEngine.Object) null)
          yield return layoutElement;
      }
    }

    private void OnAbilityButtonHoverHandler(Ability ability, bool isHovered)
    {
      // The handler is copied to a local so the null check and the call use the same delegate.
      Action<TacticalAbility, bool> onAbilityHover = this.OnAbilityHover;
      if (onAbilityHover == null)
        return;
      // The cast assumes pooled buttons only hold TacticalAbility instances, as UpdateButton
      // assigns.
      onAbilityHover((TacticalAbility) ability, isHovered);
    }

    private void UpdateButton(
      TacticalActor actor,
      AbilityButtonController abilityButton,
      TacticalAbility ability,
      string keyboardShortcut)
    {
      // Reference comparison with SelectedAbility decides the pressed look.
      bool isSelected = ability == this.SelectedAbility;
      IgnoredAbilityDisabledStatesFilter disabledStatesFilter = (IgnoredAbilityDisabledStatesFilter) null;
      // First-person-camera shots ignore the no-valid-targets state, so their button stays enabled
      // without a target in view.
      if (ability is ShootAbility && ((ShootAbility) ability).ShootAbilityDef.CanUseFirstPersonCam)
        disabledStatesFilter = IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter;
      // End turn ignores the off-map disabled state.
      if (ability is EndTurnAbility)
        disabledStatesFilter = IgnoredAbilityDisabledStatesFilter.IgnoreOffMapFilter;
      bool enabled = ability.IsEnabled(disabledStatesFilter);
      if (isSelected)
        abilityButton.IsPressedButton = true;
      else
        abilityButton.IsPressedButton = false;
      abilityButton.KeyboardShortcutHotkey = keyboardShortcut;
      abilityButton.SetButton(ability.TacticalAbilityDef.ViewElementDef.SmallIcon, enabled);
      // The willpoint cost group is shown only for abilities that use willpoints, and its text is
      // written only then.
      abilityButton.WillpointPriceGroup.SetActive(ability.UsesWillPoints);
      if (ability.UsesWillPoints)
        abilityButton.WillpointPriceText.text = ability.WillPointCost.ToString();
      abilityButton.Ability = ability;
      // The pooled buttons are copies of one prefab; each is named after the ability it holds
      // (e.g. Overwatch_AbilityDef), so one can be told from another.
      abilityButton.Button.name = ability.TacticalAbilityDef.name;
      // Old click listeners are removed before adding the new one; pooled buttons are reused, and
      // without this one click would raise selection for every ability the button ever held.
      abilityButton.ActionPoints.SetActionPoints(ability);
      ((UnityEvent) abilityButton.Button.BaseButton.onClick).RemoveAllListeners();
      ((UnityEvent) abilityButton.Button.BaseButton.onClick).AddListener((UnityAction) (() =>
      {
        Action<TacticalAbility> onAbilitySelected = this.OnAbilitySelected;
        if (onAbilitySelected == null)
          return;
        onAbilitySelected(ability);
      }));
    }

    /// <summary>
    /// Checks the inventory button first, then the bar pool in order, and returns null when no
    /// button holds the ability.
    /// </summary>
    public AbilityButtonController GetButtonForAbility(Ability ability)
    {
      if ((Ability) this._inventoryAbilityButton.Ability == ability)
        return this._inventoryAbilityButton;
      foreach (AbilityButtonController abilityButtonController in this._abilitiesBar)
      {
        if ((Ability) abilityButtonController.Ability == ability)
          return abilityButtonController;
      }
      return (AbilityButtonController) null;
    }
  }
}
