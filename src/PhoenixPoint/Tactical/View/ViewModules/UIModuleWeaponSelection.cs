/*
 * Drives the tactical HUD panel for the selected soldier's equipment. SetWeapons is the entry
 * point: it stores the selected item and fills the ammo charges bar, name and type texts,
 * damage-type rows, burst count, reserve-ammo counter and return-fire icon. It then rebuilds the
 * scroller of item buttons and ends with HandleEquipments, which adjusts the panel for medkits,
 * turrets and shields. Damage-type rows merge payload keywords with the actor's bonus keywords and
 * split them into primary and secondary groups. Scroller clicks, hotkey index selection and the
 * switch pointer only raise OnEquipmentSelected or OnEquipmentSwitched for subscribers to act on.
 */
using Base;
using Base.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Input;
using Base.Audio;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.View.ViewControllers;
using Base.Entities;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.DamageKeywords;

namespace PhoenixPoint.Tactical.View.ViewModules {
  /// <summary>
  /// Holds no game state of its own beyond the selected item and the spawned scroller elements; all
  /// displayed values are read from the equipment, its definition and its owning actor on each
  /// SetWeapons call.
  /// </summary>
  public class UIModuleWeaponSelection : UIModuleBehavior {
    [Header("Linkable objects")]
    [LinkableUIAsset]
    public GameObject AmmoPanel;
    [LinkableUIAsset]
    public GameObject EquipmentScrollerRoot;
    public RectTransform EquipmentScrollerLeashTransform;
    [LinkableUIAsset]
    public GameObject EquipmentScrollerElementPrefab;
    [LinkableUIAsset]
    public ChargesBarController AmmoChargesBarController;
    [LinkableUIAsset]
    public Image ExplosiveShredPassive;
    [LinkableUIAsset]
    public Image BulletShredPassive;
    [LinkableUIAsset]
    public Image ArmorPiercingLevelTwoPassive;
    [LinkableUIAsset]
    public Image ArmorPiercingLevelOnePassive;
    [LinkableUIAsset]
    public Image ReturnFirePassive;
    [LinkableUIAsset]
    public EquipmentSelectionElement SelectedWeaponView;
    [LinkableUIAsset]
    public Button SelectedWeaponPointer;
    [LinkableUIAsset]
    public GameObject SwitchWeaponGamepadHintGroup;
    [LinkableUIAsset]
    public Text SelectedWeaponNameText;
    [LinkableUIAsset]
    public Text SelectedWeaponTypeText;
    [LinkableUIAsset]
    public RectTransform SelectedWeaponDamageInfo;
    [LinkableUIAsset]
    public Text SelectedWeaponBurstText;
    public LocalizedTextBind BurstLocalization;
    [LinkableUIAsset]
    public UIDamageTypeVisuals DamageTypeVisualsTemplate;
    [LinkableUIAsset]
    public RectTransform DamageTypesGroup;
    [LinkableUIAsset]
    public RectTransform SecondaryDamageTypesGroup;
    [LinkableUIAsset]
    public RectTransform AvailableAmmoInfo;
    [LinkableUIAsset]
    public RectTransform AvailableAmmoToReload;
    [LinkableUIAsset]
    public Text AvailableAmmoToReloadText;
    [LinkableUIAsset]
    public Image SelectedWeaponInventoryImage;
    [LinkableUIAsset]
    public DamageKeywordDef ShredDamageKeywordDef;

    public string AvailableAmmoToReloadTemplate = "x{0}";

    /// <summary>
    /// Supplies the panel that HandleEquipments shows or hides, and the tags that choose its
    /// medkit, turret and shield branches.
    /// </summary>
    public SelectedEquipmentPanelSettings SelectedEquipmentSettings;

    private Equipment _lastSelectedEquipment;
    /// <summary>
    /// Set only by SetWeapons; null means nothing is selected, which hides the selected-equipment
    /// panel and leaves the damage info and burst text hidden.
    /// </summary>
    private Equipment _selectedEquipment;
    /// <summary>
    /// Colour given to a slot image when OnEquipmentHighlightedHandler reports it unhighlighted;
    /// highlighted slots get white.
    /// </summary>
    private Color WeaponGrey = new Color(0.66911f, 0.66911f, 0.66911f, 1f);

    /// <summary>
    /// Raised only by the selected-weapon pointer button wired in Awake.
    /// </summary>
    public event Action OnEquipmentSwitched;
    /// <summary>
    /// The bool is the incrementWeaponWheel flag; scroller and index selection always pass true.
    /// </summary>
    public event Action<Equipment, bool> OnEquipmentSelected;

    /// <summary>
    /// One entry per item from the last FillEquipmentScroller call, equipment entries first;
    /// cleared whenever the matching child objects are destroyed.
    /// </summary>
    private List<WeaponScrollerElement> _scrollerElements = new List<WeaponScrollerElement>();

    private void Awake() {
      SelectedWeaponPointer.onClick.AddListener(OnSwitchButtonClicked);
      // Removes any WeaponScrollerElement children already under the scroller root before the
      // first fill.
      ClearEquipmentScroller();
    }

    /// <summary>
    /// Returns null when no scroller element holds the selected equipment, including before the
    /// scroller has been filled.
    /// </summary>
    public PhoenixGeneralButton GetSelectedEquipmentButton()
    {
        return _scrollerElements.FirstOrDefault(elem => elem.Equipment.Equals(_selectedEquipment))?.
            GetComponent<PhoenixGeneralButton>();
    }

    /// <summary>
    /// Matches on the definition, so with two items of the same def the first one in scroller order
    /// wins.
    /// </summary>
    public PhoenixGeneralButton GetButtonForEquipment(EquipmentDef equipmentDef)
    {
        return _scrollerElements.FirstOrDefault(elem => elem.Equipment.EquipmentDef.Equals(equipmentDef))?.
            GetComponent<PhoenixGeneralButton>();
    }

    /// <summary>
    /// Runs last in SetWeapons and may overwrite texts it set. Weapons stop after the icon is set;
    /// other items need a TacticalActor owner. Tags are checked medkit, then turret, then shield,
    /// and the first match returns.
    /// </summary>
    public void HandleEquipments()
    {
        SelectedEquipmentSettings.SelectedEquipmentPanel.gameObject.SetActive(true);
        
        if (_selectedEquipment == null)
        {
            SelectedEquipmentSettings.SelectedEquipmentPanel.gameObject.SetActive(false);
            return;
        }
        
        SelectedWeaponInventoryImage.sprite = _selectedEquipment.EquipmentDef.ViewElementDef.InventoryIcon;

        if(_selectedEquipment is Weapon)
            return;

        if ((_selectedEquipment.Actor as TacticalActor) == null)
            return;
        
        if (_selectedEquipment.EquipmentDef.Tags.Contains(SelectedEquipmentSettings.MedkitItemTag)) {
            SelectedWeaponTypeText.text = _selectedEquipment.GetDisplayName().ToUpper();
            return;
        }

        if (_selectedEquipment.EquipmentDef.Tags.Contains(SelectedEquipmentSettings.TurretTag))
        {
            // Reads the character data of the first DeployTurretAbilityDef on the item and takes
            // the first WeaponDef among its bodypart items, then its equipment items.
            TacCharacterData data = _selectedEquipment.EquipmentDef.Abilities.OfType<DeployTurretAbilityDef>()
                .FirstOrDefault()
                .TacCharacterDef.Data;
            WeaponDef turretWeaponDef = data.BodypartItems.Concat<ItemDef>((IEnumerable<ItemDef>) data.EquipmentItems)
                .OfType<WeaponDef>().FirstOrDefault<WeaponDef>();

            if (turretWeaponDef != null)
            {
                SelectedWeaponDamageInfo.gameObject.SetActive(true);
                // Uses the WeaponDef overload, so values come from the payload alone with no actor
                // bonuses and no buffed marker.
                SetWeaponDamageTypes(turretWeaponDef, DamageTypeVisualsTemplate, DamageTypesGroup, SecondaryDamageTypesGroup);
                
                string burstText = BurstLocalization.Localize();
                // The turret burst shows AutoFireShotCount directly, not limited by any charges.
                burstText = turretWeaponDef.DamagePayload.AutoFireShotCount.ToString();
                SelectedWeaponBurstText.text = burstText.ToUpper();
                
                SelectedWeaponBurstText.gameObject.SetActive(true);
            }

            SelectedWeaponTypeText.gameObject.SetActive(false);
            return;
        }

        if (_selectedEquipment.EquipmentDef.Tags.Contains(SelectedEquipmentSettings.ShieldItemTag))
        {
            SelectedWeaponTypeText.text = _selectedEquipment.EquipmentDef.ViewElementDef.Description.Localize().ToUpper();
            // Shields get zero current charges and a -1 maximum, the same maximum used for weapons
            // whose ammo is hidden.
            AmmoChargesBarController.SetChargesBar(0, -1, 0, 0, 0);
            return;
        }
    }

    /// <summary>
    /// The order matters: _selectedEquipment must be stored first because later steps and
    /// HandleEquipments read it. The return-fire icon is reset before being set so it stays hidden
    /// for non-weapons.
    /// </summary>
    public void SetWeapons(EquipmentComponent equipments, InputType inputType) {
      _selectedEquipment = equipments.SelectedEquipment;
      
      Weapon selectedWeapon = _selectedEquipment as Weapon;
      if (selectedWeapon != null) {
        // Weapons whose ammo is hidden get zero charges, a -1 maximum and a burst shape of 1.
        if (!ShouldDisplayAmmoForWeapon(selectedWeapon)) {
          AmmoChargesBarController.SetChargesBar(0, -1, 1, 1, 1);
        } else {
          // Passes current and maximum charges plus the burst shape: shots per burst, projectiles
          // per shot and charges per projectile.
          AmmoChargesBarController.SetChargesBar(selectedWeapon.CommonItemData.CurrentCharges, selectedWeapon.ChargesMax, selectedWeapon.AutoFireShotsCount, selectedWeapon.ProjectilesPerShot, selectedWeapon.AmmoChargesPerProjectile);
        }
      } else if (_selectedEquipment != null) {
        // Non-weapon equipment shows its own charges with a burst shape of 1.
        AmmoChargesBarController.SetChargesBar(_selectedEquipment.CommonItemData.CurrentCharges, _selectedEquipment.ChargesMax, 1, 1, 1);
      } else {
        ClearEquipmentScroller();
      }

      SelectedWeaponView.SetEquipment(_selectedEquipment, true, true);

      if (_selectedEquipment != null) {
        ViewElementDef ved = _selectedEquipment.GetVisualElement();
        SelectedWeaponNameText.text = ved.DisplayName1.Localize().ToUpper();

        // Non-weapons show the localized description as type text. Weapons hide it because the
        // damage info takes its place. HandleEquipments may replace this text for medkits and
        // shields.
        if (selectedWeapon == null) {
          SelectedWeaponTypeText.gameObject.SetActive(true);
          SelectedWeaponTypeText.text = ved.Description.Localize();
        } else {
          SelectedWeaponTypeText.gameObject.SetActive(false);
        }
      } else {
        SelectedWeaponTypeText.gameObject.SetActive(false);
      }

      if (selectedWeapon != null) {
        SelectedWeaponDamageInfo.gameObject.SetActive(true);
        
        SetWeaponDamageTypes(selectedWeapon, DamageTypeVisualsTemplate, DamageTypesGroup, SecondaryDamageTypesGroup);
        
        SelectedWeaponBurstText.gameObject.SetActive(true);
        // Example: 3 shots per burst times 2 projectiles gives 6; with finite charges and 4 left
        // the text shows 4, with infinite charges it stays 6.
        int ammo = selectedWeapon.AutoFireShotsCount * selectedWeapon.ProjectilesPerShot;
        if (!selectedWeapon.InfiniteCharges && selectedWeapon.CommonItemData.CurrentCharges < ammo) {
          ammo = selectedWeapon.CommonItemData.CurrentCharges;
        }
        string burstText = BurstLocalization.Localize();
        burstText = ammo.ToString();
        SelectedWeaponBurstText.text = burstText.ToUpper();
      } else {
        SelectedWeaponDamageInfo.gameObject.SetActive(false);
        SelectedWeaponBurstText.gameObject.SetActive(false);

        // SetWeaponDamageTypes re-activates this group the next time a weapon or turret is shown.
        DamageTypesGroup.gameObject.SetActive(false);
        
      }

      // Accepts null, in which case it only hides the reload counter.
      SetAvailableAmmo(selectedWeapon);
      FillEquipmentScroller(equipments, inputType);

      ResetPassiveWeaponAbilitiesImages();
      SetPassiveWeaponAbilitiesImages(_selectedEquipment);
      
      HandleEquipments();
    }

    /// <summary>
    /// The index is zero-based into Equipments; an index past the end or a disabled item does
    /// nothing.
    /// </summary>
    public void SetWeaponByIndex(EquipmentComponent equipments, int index) {
      if (equipments.Equipments.Count() > index) {
        Equipment equipment = equipments.Equipments[index];
        if (equipment.Enabled) {
          OnEquipmentSelected?.Invoke(equipment, true);
        }
      }
    }

    public void PlayPointerClickSound() {
      SelectedWeaponPointer.GetComponent<UIButtonSounds>().OnPointerClick();
    }

    /// <summary>
    /// Keyboard and mouse show the per-element hotkeys and the pointer, joystick shows the gamepad
    /// hint group, and any other input type hides all three.
    /// </summary>
    public void SwitchInputHints(InputType inputType)
    {
        foreach (WeaponScrollerElement element in _scrollerElements)
        {
            element.HotkeyGroupObject.SetActive(inputType == InputType.KeyboardMouse);
        }

        SelectedWeaponPointer.gameObject.SetActive(inputType == InputType.KeyboardMouse);
        SwitchWeaponGamepadHintGroup.SetActive(inputType == InputType.Joystick);
    }

    /// <summary>
    /// Non-DirectLine payloads always show ammo. A DirectLine weapon shows ammo only when it has an
    /// actor and its default attack is not a bash or is a bash that consumes charges.
    /// </summary>
    private bool ShouldDisplayAmmoForWeapon(Weapon weapon) {
      if (weapon.GetDamagePayload().DamageDeliveryType != DamageDeliveryType.DirectLine) {
        return true;
      }

      TacticalActor actor = weapon.TacticalActor;
      if (actor == null) {
        return false;
      }

      BashAbility bashAbility = actor.GetDefaultAttackAbility(weapon) as BashAbility;

      return bashAbility == null || bashAbility.BashAbilityDef.ConsumedCharges != 0;
    }

    /// <summary>
    /// For the payload's top-priority type, the value is GenerateDamageValue with the actor's
    /// BonusAttackDamage stat, and it is buffed when that stat is above zero. Other types add the
    /// payload keyword value to the first matching actor bonus keyword. Example: payload 10 plus
    /// bonus 5 gives 15, buffed; no match anywhere gives 0.
    /// </summary>
    private float GetDamageTypeValue(TacticalActor tacticalActor, DamagePayload payload,
      PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef damageType, out bool isBuffed) {
      isBuffed = false;
      if (payload.GetTopPriorityDamageType() == damageType) {
        BaseStat bonusAttackDamage = null;
        if (tacticalActor != null) {
          bonusAttackDamage = tacticalActor.CharacterStats.BonusAttackDamage;
        }

        isBuffed = bonusAttackDamage != null && (float) bonusAttackDamage > 0f;
        return payload.GenerateDamageValue(bonusAttackDamage);
      }

      DamageKeywordPair def = payload.DamageKeywords.FirstOrDefault<DamageKeywordPair>(
        (Func<DamageKeywordPair, bool>) (x =>
          x.DamageKeywordDef.DamageTypeDef == damageType));
      float returnValue = 0.0f;
      if (def != null) {
        returnValue = def.Value;
      }

      // Reset so a payload match is not mistaken for an actor bonus in the check below.
      def = null;
      if (tacticalActor != null) {
        def = tacticalActor.GenerateBonusDamageKeywordsList()
          .FirstOrDefault((Func<DamageKeywordPair, bool>) (x =>
            x.DamageKeywordDef.DamageTypeDef == damageType));
      }
      if (def != null) {
        returnValue += def.Value;
        isBuffed = true;
      }

      return returnValue;
    }

    /// <summary>
    /// Lazy iterator. Without KeywordFlow it yields only the top-priority type; with it, it yields
    /// each keyword flagged ShowInWeaponSelection in payload order, duplicates included.
    /// </summary>
    private IEnumerable<PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef>
      GetDamageTypes(DamagePayload payload) {
      if (!payload.KeywordFlow) {
        yield return payload.GetTopPriorityDamageType();
      } else {
        foreach (DamageKeywordPair keywordPair in payload.DamageKeywords) {
          if (keywordPair.DamageKeywordDef.ShowInWeaponSelection) {
            yield return keywordPair.DamageKeywordDef.DamageTypeDef;
          }
        }
      }
    }

    /// <summary>
    /// Yields the damage types of the actor's bonus keywords that are flagged for display.
    /// </summary>
    private IEnumerable<PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef>
      GetDamageTypes(TacticalActor actor) {
      return actor.GenerateBonusDamageKeywordsList()
        .Where<DamageKeywordPair>((Func<DamageKeywordPair, bool>) (t => t.DamageKeywordDef.ShowInWeaponSelection))
        .Select<DamageKeywordPair,
          PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef>(
          (Func<DamageKeywordPair, PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef>) (x =>
            x.DamageKeywordDef.DamageTypeDef));
    }

    /// <summary>
    /// Payload types come first, then actor bonus types; Distinct drops repeats while keeping
    /// first-seen order.
    /// </summary>
    private IEnumerable<PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef>
      GetDamageTypes(Weapon weapon) {
      TacticalActor actor = weapon.TacticalActor;
      IEnumerable<PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef> damageTypes =
        GetDamageTypes(weapon.GetDamagePayload());
      if (actor != null) {
        damageTypes = damageTypes.Concat(GetDamageTypes(actor));
      }

      return damageTypes.Distinct();
    }

    /// <summary>
    /// Only standard damage effects count as primary; every other damage type goes to the secondary
    /// group.
    /// </summary>
    private bool IsPrimaryDamageType(
      PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef damageTypeBaseEffectDef) {
      return damageTypeBaseEffectDef is StandardDamageTypeEffectDef;
    }

    /// <summary>
    /// Looks in the payload keywords first, then the actor's bonus list, and returns null when
    /// neither matches. Callers here pass a null actor, so only payload keywords are found.
    /// </summary>
    private DamageKeywordDef TryGetDamageKeyword(
      PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef damageEffect,
      DamagePayload payload, TacticalActor actor) {
      if (payload != null) {
        var keywordFromPayload = payload.DamageKeywords.FirstOrDefault(x => x.DamageKeywordDef.DamageTypeDef == damageEffect);
        if (keywordFromPayload != null) {
          return keywordFromPayload.DamageKeywordDef;
        }
      }

      if (actor != null) {
        var keywordFromActorBonuses =
          actor.GenerateBonusDamageKeywordsList().FirstOrDefault(x =>
            x.DamageKeywordDef.DamageTypeDef == damageEffect);
        if (keywordFromActorBonuses != null) {
          return keywordFromActorBonuses.DamageKeywordDef;
        }
      }
      
      return null;
    }

    /// <summary>
    /// Turret path with no actor. If no standard type is present, the top-priority type is added to
    /// primary, so the primary group always gets at least one entry. Example: types [A, B], none
    /// standard, top type A: primary [A], secondary [B].
    /// </summary>
    private void SetWeaponDamageTypes(WeaponDef weaponDef, UIDamageTypeVisuals template,
      RectTransform damageTypesGroup, RectTransform secondaryDamageTypesGroup) {
      damageTypesGroup.gameObject.SetActive(true);

      var damagePayload = weaponDef.DamagePayload;
      var types = GetDamageTypes(damagePayload).ToList();
      var primaryDamageTypes = types.Where(IsPrimaryDamageType).ToList();
      if (primaryDamageTypes.IsEmpty()) {
        primaryDamageTypes.Add(damagePayload.GetTopPriorityDamageType());
      }
      // Lazy query that is evaluated when the secondary container is filled, after the primary
      // list is final.
      var secondaryDamageTypes = types.Where(x => !primaryDamageTypes.Contains(x));
      
      damageTypesGroup.EnsureActiveComponentsInContainer(template, primaryDamageTypes,
        (elem, damageType) => {
          // The primary flag is recomputed per type, so a non-standard type added by the fallback
          // is drawn as not primary.
          elem.SetVisuals(TryGetDamageKeyword(damageType, damagePayload, null), damageType, 
            GetDamageTypeValue(null, damagePayload, damageType, out bool isBuffed), IsPrimaryDamageType(damageType), isBuffed, ShredDamageKeywordDef);
        });

      // The secondary group is optional; when it is absent only primary types are drawn.
      if (secondaryDamageTypesGroup == null) {
        return;
      }

      secondaryDamageTypesGroup.EnsureActiveComponentsInContainer(template, secondaryDamageTypes,
        (elem, damageType) => {
          elem.SetVisuals(TryGetDamageKeyword(damageType, damagePayload, null),
            damageType, GetDamageTypeValue(null, damagePayload, damageType, out bool isBuffed), false, isBuffed, ShredDamageKeywordDef);
        });
    }

    /// <summary>
    /// Same split as the WeaponDef overload, but the types include the actor's bonus keywords and
    /// the values use the actor for bonus damage and the buffed marker.
    /// </summary>
    private void SetWeaponDamageTypes(Weapon weapon, UIDamageTypeVisuals template,
      RectTransform damageTypesGroup, RectTransform secondaryDamageTypesGroup) {
      damageTypesGroup.gameObject.SetActive(true);

      var tacActor = weapon.TacticalActor;
      var damagePayload = weapon.GetDamagePayload();
      var types = GetDamageTypes(weapon).ToList();
      var primaryDamageTypes = types.Where(IsPrimaryDamageType).ToList();
      if (primaryDamageTypes.IsEmpty()) {
        primaryDamageTypes.Add(damagePayload.GetTopPriorityDamageType());
      }
      var secondaryDamageTypes = types.Where(x => !primaryDamageTypes.Contains(x));

      damageTypesGroup.EnsureActiveComponentsInContainer(template, primaryDamageTypes,
        (elem, damageType) => {
          elem.SetVisuals(TryGetDamageKeyword(damageType, damagePayload, null), damageType, 
            GetDamageTypeValue(tacActor, damagePayload, damageType, out bool isBuffed), IsPrimaryDamageType(damageType), isBuffed, ShredDamageKeywordDef);
        });
      
      if (secondaryDamageTypesGroup == null) {
        return;
      }

      secondaryDamageTypesGroup.EnsureActiveComponentsInContainer(template, secondaryDamageTypes,
        (elem, damageType) => {
          elem.SetVisuals(TryGetDamageKeyword(damageType, damagePayload, null),
            damageType, GetDamageTypeValue(tacActor, damagePayload, damageType, out bool isBuffed), false, isBuffed, ShredDamageKeywordDef);
        });
    }

    private void SetAvailableAmmo(Weapon weapon) {
      // Hidden first so every early return leaves the counter hidden.
      AvailableAmmoToReload.gameObject.SetActive(false);

      if (weapon == null) {
        return;
      }

      if (weapon.InfiniteCharges) {
        return;
      }

      TacticalActor tacticalActor = weapon.TacticalActor;
      if (tacticalActor == null) {
        return;
      }

      // Counts compatible ammo items across equipped and inventory slots; each item counts once,
      // whatever charges it holds.
      int ammoReloadFull = tacticalActor.Equipments.Items.Concat(tacticalActor.Inventory.Items)
        .OfType<TacticalItem>().Where(weapon.IsCompatibleAmmo).Count();
      
      AvailableAmmoToReloadText.text = string.Format(AvailableAmmoToReloadTemplate, ammoReloadFull);
      var uicolorController = AvailableAmmoToReloadText.GetComponent<UIColorController>();
      if (uicolorController) {
        // The warning colour turns on when no reload is available.
        uicolorController.WarningActive = ammoReloadFull == 0;
        uicolorController.UpdateColor();
      }

      // The text is updated even when the counter stays hidden, for weapons whose ammo is not
      // displayed.
      if (ShouldDisplayAmmoForWeapon(weapon)) {
        AvailableAmmoToReload.gameObject.SetActive(true);
      }
    }

    private void OnSwitchButtonClicked() {
      OnEquipmentSwitched?.Invoke();
    }

    private void OnEquipmentClicked(Equipment equipment, bool incrementWeaponWheel) {
      OnEquipmentSelected?.Invoke(equipment, incrementWeaponWheel);
    }

    /// <summary>
    /// Destroys only children carrying WeaponScrollerElement, so other children of the root are
    /// kept. Unity's Destroy takes effect at the end of the frame.
    /// </summary>
    private void ClearEquipmentScroller() {
      foreach (Transform weapon in EquipmentScrollerRoot.transform) {
        if (weapon.GetComponent<WeaponScrollerElement>() != null) {
          Destroy(weapon.gameObject);
        }
      }

      _scrollerElements.Clear();
    }

    /// <summary>
    /// Builds the scroller in two passes. Equipment items come first, labelled by their 1-based
    /// position among equipment. Non-equipment items follow with label 0 and no selection handler.
    /// Example: items A, B (non-equipment), C give A=1, C=2, then B=0.
    /// </summary>
    private void FillEquipmentScroller(EquipmentComponent equipmentComponent, InputType inputType) {
      ClearEquipmentScroller();

      List<Equipment> equipments = equipmentComponent.Items.OfType<Equipment>().ToList();
      foreach (Equipment equipment in equipments) {
        WeaponScrollerElement element = Instantiate(EquipmentScrollerElementPrefab, EquipmentScrollerRoot.transform).GetComponent<WeaponScrollerElement>();
        
        bool isSelected = equipment != null && equipment.IsSelected;
        int equipmentIndex = equipments.IndexOf(equipment) + 1;

        element.SetElement(equipment, equipmentIndex, isSelected);
        element.ElementSelected += OnEquipmentScrollerElementSelected;

        _scrollerElements.Add(element);
      }
      
      foreach (TacticalItem item in equipmentComponent.Items) {
        if (!(item is Equipment)) {
          WeaponScrollerElement element = Instantiate(EquipmentScrollerElementPrefab, EquipmentScrollerRoot.transform).GetComponent<WeaponScrollerElement>();
          
          element.SetElement(item, 0, false);
          
          _scrollerElements.Add(element);
        }
      }
      // Applied after the new elements exist so their hotkey groups match the current input type.
      SwitchInputHints(inputType);
    }

    /// <summary>
    /// Delegate.Combine appends the highlight handler to any existing one, so calling this twice on
    /// the same elements subscribes both handlers twice.
    /// </summary>
    private void SetClickEvents(EquipmentSelectionElement[] selectionElements) {
      foreach (EquipmentSelectionElement element in selectionElements) {
        element.OnEquipmentElementSelected += OnEquipmentClicked;
        element.OnEquipmentHighlighted = (Action<bool, GameObject>)Delegate.Combine(element.OnEquipmentHighlighted, new Action<bool, GameObject>(OnEquipmentHighlightedHandler));
      }
    }

    /// <summary>
    /// Only the return-fire icon is reset; the other passive images are left as they are.
    /// </summary>
    private void ResetPassiveWeaponAbilitiesImages() {
      ReturnFirePassive.gameObject.SetActive(false);
    }

    /// <summary>
    /// The icon shows when the actor has an enabled ReturnFireAbility bound to this weapon. The
    /// filter ignores no-valid-targets and not-enough-action-points states, so the icon still shows
    /// while out of action points. The passive root is activated for any weapon.
    /// </summary>
    private void SetPassiveWeaponAbilitiesImages(Equipment activeEquipment) {
      if (!(activeEquipment is Weapon weapon)) {
        return;
      }
      bool returnFireActive = false;

      TacticalActor actor = weapon.TacticalActor;
      if (actor != null) 
      {
        var returnFireAbilities = actor.GetAbilities<ReturnFireAbility>().Where(x => x.Weapon == weapon);
        IgnoredAbilityDisabledStatesFilter filter = new IgnoredAbilityDisabledStatesFilter(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter,
          AbilityDisabledState.NotEnoughActionPoints);

        returnFireActive = returnFireAbilities.Any(x => x.IsEnabled(filter));
      }

      ReturnFirePassive.gameObject.SetActive(returnFireActive);
      ReturnFirePassive.GetComponent<WeaponPassiveAbilitiesEntry>().SetPercentage(0);
      SelectedWeaponView.PassiveAbilitiesRoot.SetActive(true);
    }

    #region Event Listeners

    /// <summary>
    /// Expects the slot to carry an Image component; highlighted slots turn white, others
    /// WeaponGrey.
    /// </summary>
    private void OnEquipmentHighlightedHandler(bool isHighlighted, GameObject slot) {
      if (isHighlighted) {
        slot.GetComponent<Image>().color = Color.white;
        return;
      }
      slot.GetComponent<Image>().color = WeaponGrey;
    }

    #endregion

    /// <summary>
    /// Serialized so the panel and tags can be assigned in the inspector.
    /// </summary>
    [Serializable]
    public struct SelectedEquipmentPanelSettings {
      public RectTransform SelectedEquipmentPanel;
      public GameTagDef ShieldItemTag;
      public GameTagDef MedkitItemTag;
      public GameTagDef TurretTag;
    }

    /// <summary>
    /// Scroller selections always request incrementWeaponWheel true, whereas OnEquipmentClicked
    /// forwards the caller's flag.
    /// </summary>
    private void OnEquipmentScrollerElementSelected(Equipment equipment)
    {
      OnEquipmentSelected?.Invoke(equipment, true);
    }
  }
}
