/*
 * Drives the first-person free-aim HUD: crosshairs, two warnings, a targeting info panel and a
 * ring of dots that shows weapon spread. InitFirstPersonShootingLayout stores the view context and
 * shows the layout. Until that call Update does nothing; after it, each frame
 * UpdateAccuracyIndicator resizes the ring from the selected weapon's spread and the camera's
 * field of view, and aims a light along the shot. When the aimed-at damage receiver changes,
 * OnNewDamageReceiverSelected moves the highlight, sets the friendly-fire and out-of-range
 * warnings, destroys old entries and rebuilds the panel through the slot, item or structural
 * target builder, all of which add rows through CreateInfoEntry. ClearFirstPersonShootingLayout
 * removes the highlight and hides everything.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.UI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.View.ViewControllers;
using Base.UI;
using Base.Utils.GameConsole;
using Base;
using Base.Cameras;
using Base.Entities.Abilities;
using I2.Loc;

namespace PhoenixPoint.Tactical.View.ViewModules
{
    public class UIModuleFreeFirstPersonShooting : UIModuleBehavior
    {
        /// <summary>
        /// Scene objects linked in the editor. Crosshair_FreeAim and Crosshair_FreeAimDisabled are
        /// switched as a pair, and the two warnings appear over the crosshair.
        /// </summary>
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public GameObject Crosshair_FreeAim;

        [LinkableUIAsset]
        public GameObject Crosshair_FreeAimDisabled;

        [LinkableUIAsset]
        public GameObject Crosshair_FFWarning;

        [LinkableUIAsset]
        public GameObject Crosshair_OutOfRangeWarning;

        /// <summary>
        /// Hidden in Awake and shown only by the slot, item and structural target panel builders.
        /// </summary>
        [LinkableUIAsset]
        public GameObject TargetingInfoPanel;

        [LinkableUIAsset]
        public RectTransform HealthbarLeashTransform;

        [LinkableUIAsset]
        public Text NameText;

        /// <summary>
        /// Shown in place of stats when the aimed-at slot or item is disabled; the builder stops
        /// right after showing it.
        /// </summary>
        [LinkableUIAsset]
        public GameObject BodyPartDestroyedVisuals;

        [LinkableUIAsset]
        public GameObject DisableEffectTitle;

        /// <summary>
        /// AccuracyIndicator100 gates UpdateAccuracyIndicator: while it is missing or inactive, no
        /// spread work is done that frame.
        /// </summary>
        [LinkableUIAsset]
        public GameObject AccuracyIndicator50;
        [LinkableUIAsset]
        public GameObject AccuracyIndicator100;
        [LinkableUIAsset]
        public GameObject AimingPanel;
        [LinkableUIAsset]
        public GameObject AimingLines;
        [LinkableUIAsset] public Text AccuracyText50;
        [LinkableUIAsset] public Text AccuracyText100;
        [LinkableUIAsset] public GameObject AccuracyText50Pos;
        [LinkableUIAsset] public GameObject AccuracyText100Pos;
        /// <summary>
        /// Template for the ring of spread dots. It stays hidden, and the clones made in
        /// UpdateAccuracyIndicator are parented beside it and activated.
        /// </summary>
        [LinkableUIAsset]
        public GameObject AccuracyDot;
        [LinkableUIAsset]
        public GameObject FPSVignette;
        /// <summary>
        /// Entries made from DisableEffectEntryPrefab go under DisableEffectsParent, and entries
        /// made from DisableWeaponEffectEntryPrefab go under DisableWeaponEffectsParent;
        /// CreateInfoEntry picks the prefab by its flag.
        /// </summary>
        [LinkableUIAsset]
        public GameObject DisableEffectsParent;
        [LinkableUIAsset]
        public GameObject DisableEffectEntryPrefab;
        [LinkableUIAsset]
        public GameObject DisableWeaponEffectsParent;
        [LinkableUIAsset]
        public GameObject DisableWeaponEffectEntryPrefab;

        /// <summary>
        /// The receiver now highlighted under the crosshair, or null. OnNewDamageReceiverSelected
        /// returns early when handed this same object, so the field is reset to null whenever the
        /// highlight is removed elsewhere.
        /// </summary>
        public IDamageReceiver SelectedDamageReceiver;

        public AK.Wwise.Event EnterSholderCamEvent;
        public AK.Wwise.Event ExitSholderCamEvent;

        /// <summary>
        /// When set, its attack type and projectile spread multiplier feed the spread ring; when
        /// null, the regular attack type is used with no multiplier.
        /// </summary>
        public ShootAbility SelectedAbility;

      
        
        /// <summary>
        /// Localization keys for the labels of the info panel rows; each is resolved through
        /// LocalizationManager at the moment a row is built.
        /// </summary>
        [Header("Translation keys")]
        public LocalizedTextBind RemoveAbilityTextKey;
        public LocalizedTextBind ShotsTextKey;
        public LocalizedTextBind RangeTextKey;
        public LocalizedTextBind ActionPointsTextKey;
        public LocalizedTextBind MoveRangeTextKey;
        public LocalizedTextBind WillpowerTextKey;
        public LocalizedTextBind MaxHitPointsTextKey;

        private FirstPersonInfoPanelStatusBars _statusBars;
        
        // ReSharper disable once InconsistentNaming
        private TacticalViewContext _context;

        /// <summary>
        /// Starts the module, the panel and the dot template hidden, with no receiver selected, and
        /// caches the status bars component used by UpdateInfoPanelStatusBars.
        /// </summary>
        private void Awake()
        {
            SelectedDamageReceiver = null;

            _statusBars = TargetingInfoPanel.GetComponent<FirstPersonInfoPanelStatusBars>();
            TargetingInfoPanel.SetActive(false);
            gameObject.SetActive(false);
            AccuracyDot.SetActive(false);
        }

        private void Update()
        {
            // Both guards keep per-frame work off until InitFirstPersonShootingLayout has supplied
            // the context and activated the module.
            if (!gameObject.activeInHierarchy) return;
            if (_context == null) return;

            UpdateAccuracyIndicator();
        }

        /// <summary>
        /// Must run before any per-frame indicator update, because it supplies the context that
        /// Update checks. The optional indicators use null-conditional calls, so a layout without
        /// them still works. The dot template's parent container is shown, not the template itself.
        /// </summary>
        public void InitFirstPersonShootingLayout(TacticalViewContext context)
        {
            _context = context;

            Crosshair_FreeAim.SetActive(true);
            gameObject.SetActive(true);

            AccuracyIndicator50?.SetActive(true);
            AccuracyIndicator100?.SetActive(true);
            AimingPanel?.SetActive(true);
            AccuracyDot?.transform.parent.gameObject.SetActive(true);
            FPSVignette.SetActive(true);
            SetWeaponDamageDisplay(context.View.SelectedActor.Equipments.SelectedEquipment);
        }

        /// <summary>
        /// Removing the highlight and clearing SelectedDamageReceiver first ensures the next
        /// session's first selection is not dropped by the same-receiver early return.
        /// </summary>
        public void ClearFirstPersonShootingLayout()
        {
            if (SelectedDamageReceiver != null)
            {
                HighlightDamageReceiver(SelectedDamageReceiver, false);
                SelectedDamageReceiver = null;
            }

            Crosshair_FreeAim.SetActive(false);
            Crosshair_FreeAimDisabled.SetActive(false);
            TargetingInfoPanel.SetActive(false);
            Crosshair_FFWarning.SetActive(false);
            Crosshair_OutOfRangeWarning.SetActive(false);
            
            AccuracyIndicator50?.SetActive(false);
            AccuracyIndicator100?.SetActive(false);
            AimingPanel?.SetActive(false);
            AccuracyDot?.transform.parent.gameObject.SetActive(false);
            AccuracyText100.gameObject.SetActive(false);
            AccuracyText50.gameObject.SetActive(false);
            
            gameObject.SetActive(false);
            FPSVignette.SetActive(false);
        }

        public void OnNewDamageReceiverSelected(IDamageReceiver damageReceiver, bool inRange)
        {
            // Repeated calls with an unchanged receiver do nothing; this includes null following
            // null.
            if (damageReceiver == SelectedDamageReceiver) return;

            // target dead
            if (damageReceiver != null && damageReceiver.GetActor() != null && damageReceiver.GetActor().IsDead)
            {
                // A dead target hides the panel and the old highlight is removed.
                // SelectedDamageReceiver is cleared, so returning to the same target selects it
                // again. The dead actor is never highlighted.
                Crosshair_OutOfRangeWarning.SetActive(false);
                TargetingInfoPanel.SetActive(false);
                if (SelectedDamageReceiver != null)
                    HighlightDamageReceiver(SelectedDamageReceiver, false);
                SelectedDamageReceiver = null;

                return;
            }


            // The warning is flipped only when its state disagrees with inRange. For example, a
            // warning shown while inRange is true gets hidden.
            if (Crosshair_OutOfRangeWarning.activeInHierarchy == inRange)
                Crosshair_OutOfRangeWarning.SetActive(!inRange);

            if (SelectedDamageReceiver != null)
                HighlightDamageReceiver(SelectedDamageReceiver, false);

            // The friendly-fire warning is reset on every call and set again only for an actor of
            // the viewer's faction, which also hides the out-of-range warning.
            Crosshair_FFWarning.SetActive(false);
            if (damageReceiver != null && damageReceiver.GetActor() != null)
            {
                var friendly = damageReceiver.GetActor().IsFromViewerFaction;

                HighlightDamageReceiver(damageReceiver, true, friendly);

                if (friendly)
                {
                    Crosshair_FFWarning.SetActive(true);
                    Crosshair_OutOfRangeWarning.SetActive(false);
                }
            }

            // ItemSlot is tested before TacticalItem and structural targets. Each path first
            // destroys old rows, because the panel builders only append rows.
            if (damageReceiver is ItemSlot slot)
            {
                CleanEffectEntries(DisableEffectsParent.transform);
                CleanEffectEntries(DisableWeaponEffectsParent.transform);

                UpdateSlotInfoPanel(slot);
            }
            else if (damageReceiver is TacticalItem item)
            {
                CleanEffectEntries(DisableEffectsParent.transform);
                CleanEffectEntries(DisableWeaponEffectsParent.transform);

                UpdateItemInfoPanel(item);
            }
            else if (damageReceiver != null && damageReceiver.GetActor() is StructuralTarget target)
            {
                CleanEffectEntries(DisableEffectsParent.transform);
                CleanEffectEntries(DisableWeaponEffectsParent.transform);

                UpdateStructuralTargetInfoPanel(target);
            }
            else
            {
                // Anything else, including a null receiver, hides the panel and both warnings; the
                // receiver is still stored below.
                TargetingInfoPanel.SetActive(false);
                Crosshair_FFWarning.SetActive(false);
                Crosshair_OutOfRangeWarning.SetActive(false);
            }

            // Stored after highlighting so that the next call can remove this highlight.
            SelectedDamageReceiver = damageReceiver;
        }

        /// <summary>
        /// Only children that carry a FreeCamTargetingInfoEntry are destroyed, so any other
        /// children of the parent stay.
        /// </summary>
        public void CleanEffectEntries(Transform parent)
        {
            foreach (Transform child in parent)
                if (child.GetComponent<FreeCamTargetingInfoEntry>() != null)
                    Destroy(child.gameObject);
        }

        /// <summary>
        /// Number of dots in the spread ring. UpdateAccuracyIndicator grows or shrinks
        /// _accuracyDots to this count every frame, so it can be changed at runtime.
        /// </summary>
        public int AccuracyDotsCount = 80;
        private List<GameObject> _accuracyDots = new List<GameObject>();

        /// <summary>
        /// Passes the receiver and prediction to the cached status bars, activating them first if
        /// they are inactive.
        /// </summary>
        public void UpdateInfoPanelStatusBars(IDamageReceiver damageReceiver, DamagePrediction damagePrediction)
        {
            // Makes sure the status bars are active
            if (!_statusBars.gameObject.activeSelf) _statusBars.gameObject.SetActive(true);

            _statusBars.SetStatusBars(damageReceiver, damagePrediction);

            int killChancePercent = 0;
            if (damagePrediction != null) killChancePercent = Mathf.RoundToInt(damagePrediction.KillChance * 100);
        }

        /// <summary>
        /// After this call exactly one of the enabled and disabled crosshairs is visible.
        /// </summary>
        public void UpdateCrosshairStatus(bool enabled)
        {
            Crosshair_FreeAim.SetActive(enabled);
            Crosshair_FreeAimDisabled.SetActive(!enabled);
        }

        private void SetWeaponDamageDisplay(Equipment activeEquipment)
        {
        }

        /// <summary>
        /// Runs every frame while the module is active. It works out the spread angle in degrees,
        /// turns it into a fraction of the screen, scales the ring, aiming panel and labels, places
        /// the dots and points the first-person light along the aim.
        /// </summary>
        private void UpdateAccuracyIndicator()
        {
            if (AccuracyIndicator100 == null || !AccuracyIndicator100.activeInHierarchy)
                return;

            var cam = _context.CameraDirector.Camera;
            var actor = _context.View.SelectedActor;
            var weapon = actor.Equipments.SelectedWeapon;
            var actorShareData = actor.SharedData;

            // Without a selected ability, the regular attack type is used for the spread.
            var spread = TacticalActor.ConsoleVar_WeaponSpread *
                         weapon.GetWeaponSpread(SelectedAbility != null ? SelectedAbility.AttackType : AttackType.Regular, weapon.GetAllSpreadMultipliers(actor),
                             actor.CharacterStats.Accuracy);

            // The ability's multiplier is applied on top of the weapon spread, which has already
            // been multiplied by the console spread variable.
            if (SelectedAbility != null)
                spread *= SelectedAbility.ShootAbilityDef.ProjectileSpreadMultiplier;

            // A floor of 0.01 keeps scale above zero, because the aiming lines below divide by it.
            if (spread == 0)
                spread = 0.01f;

            // Spread is compared with half the vertical field of view, so it acts as a half-angle,
            // and scale is the ring's share of the screen height. Example: spread 5 with
            // fieldOfView 60 gives tan 5° / tan 30° ≈ 0.0875 / 0.577 ≈ 0.15.
            var scale = Mathf.Tan(Mathf.Deg2Rad * spread) / Mathf.Tan(Mathf.Deg2Rad * (cam.fieldOfView / 2f));
            var indicatorScale = new Vector3(scale, scale, 1);
            AccuracyIndicator100.transform.localScale = indicatorScale;
            if (AimingPanel != null)
            {
                AimingPanel.transform.localScale = indicatorScale;
                // The lines get the inverse scale on Y. Inside the scaled AimingPanel their net
                // vertical scale stays 1, while they follow the panel's horizontal scale.
                var linesScale = new Vector3(1, 1/scale, 1);
                AimingLines.transform.localScale = linesScale;
            }

            var recTransform = AccuracyIndicator100.transform as RectTransform;

            //update dots count
            while (AccuracyDotsCount < _accuracyDots.Count)
                Destroy(_accuracyDots.PopLast());
            // Clones are parented to the template's parent and reset to unit scale, so they sit in
            // the same space as AccuracyDot.
            while (AccuracyDotsCount > _accuracyDots.Count)
            {
                var dot = Instantiate(AccuracyDot);
                dot.transform.SetParent(AccuracyDot.transform.parent);
                dot.transform.localScale = Vector3.one;
                dot.SetActive(true);
                _accuracyDots.Add(dot);
            }

            // update dots position
            var r = recTransform.rect.height * scale / 2f;
            const float dotCorrection = 0.935f; //Warnings and dots does not exact circle border, need to be corrected
            // r is half the indicator rect height times scale, and R is that radius after the
            // correction factor.
            var R = dotCorrection * r;
            // Dots start at the top, since sin 0 and cos 0 put dot 0 at (0, R), and go clockwise.
            // With 80 dots the step is 4.5°, so dot 20 lands at (R, 0).
            var angleStep = 360f / AccuracyDotsCount;

            var dotPosition = new Vector3();
            for (var i = 0; i < AccuracyDotsCount; i++)
            {
                var angle = i * angleStep * Mathf.Deg2Rad;
                dotPosition.x = R * Mathf.Sin(angle);
                dotPosition.y = R * Mathf.Cos(angle);
                _accuracyDots[i].transform.localPosition = dotPosition;
            }

            AccuracyText50.transform.position = AccuracyText50Pos.transform.position;
            AccuracyText100.transform.position = AccuracyText100Pos.transform.position;
            
            recTransform = AccuracyText100.transform as RectTransform;
            // The percentage labels are shown only while the label width is below half the ring
            // radius, which hides them when the ring is small.
            bool isActive = recTransform.rect.width < r/2;
            AccuracyText100.gameObject.SetActive(isActive);
            isActive = recTransform.rect.width < r/2;
            AccuracyText50.gameObject.SetActive(isActive);

            // The light starts at the first-person camera's last position and points at its
            // target. Its cone angle is twice the half-angle spread, and its range argument is
            // 100.
            var playerCamera = _context.CameraDirector.Manager.CurrentBehavior as FirstPersonCamera;

            var aimingSource = playerCamera.GetLastPosition();
            var aimingDirection = (playerCamera.Target - aimingSource).normalized;
            _context.View.SetFPSLight(aimingSource, aimingDirection, 100, spread*2);
        }

        /// <summary>
        /// Builds the panel for a body-part slot. Only items with a BodyPartAspect count; their
        /// speed, willpower, endurance and bleed values are summed, and their abilities, bash
        /// excluded, are listed as lost. The name is taken from each such item that has a display
        /// name, so the last one wins. A disabled slot shows the destroyed visuals and stops before
        /// any rows are made. Weapon rows for every direct item are added last.
        /// </summary>
        private void UpdateSlotInfoPanel(ItemSlot itemSlot)
        {
            if (itemSlot == null)
            {
                TargetingInfoPanel.SetActive(false);
                return;
            }

            TargetingInfoPanel.SetActive(true);

            DisableEffectTitle.SetActive(false);
            DisableEffectsParent.SetActive(false);
            DisableWeaponEffectsParent.SetActive(false);
            BodyPartDestroyedVisuals.SetActive(false);

            var sumSpeed = 0f;
            var sumWillpower = 0f;
            var sumEndurance = 0f;
            var sumDamage = 0f;

            var removeAbilityList = new List<TacticalAbilityDef>();
            var hasItem = false;
            foreach (TacticalItem item in itemSlot.GetAllDirectItems(false))
            {
                var bodyPart = item.BodyPartAspect;
                if (bodyPart == null)
                    continue;

                var itemName = item.TacticalItemDef.ViewElementDef?.DisplayName1.Localize();
                if (itemName.IsNullOrEmpty() == false)
                    UnityUtil.SetText(NameText, itemName);

                if (itemSlot.Enabled == false)
                {
                    BodyPartDestroyedVisuals.SetActive(true);
                    return;
                }

                hasItem = true;

                sumSpeed += bodyPart.Speed;
                sumWillpower += bodyPart.WillPower;
                sumEndurance += bodyPart.Endurance;
                sumDamage += bodyPart.BleedValue;

                foreach (AbilityDef abilityDef in item.TacticalItemDef.Abilities)
                    if ((abilityDef is TacticalAbilityDef) && !(abilityDef is BashAbilityDef))
                        removeAbilityList.Add(abilityDef as TacticalAbilityDef);

                // The effects list becomes visible once an enabled body-part item is found.
                DisableEffectsParent.SetActive(true);
            }

            if (hasItem)
            {
                var actor = itemSlot.GetActor() as TacticalActor;
                if (actor != null)
                {
                    // Endurance is shown as max hit points: an endurance of 10 with a multiplier
                    // of 2 is listed as -20.
                    sumEndurance *= actor.TacticalActorBaseDef.EnduranceToHealthMultiplier;

                    // When the actor's zero-health status carries a damage effect, one status row
                    // is added, with the summed bleed values as its amount.
                    var status = actor.TacticalActorDef.ZeroBodyPartHealthStatus as TacEffectStatusDef;
                    if (status != null)
                    {
                        var damage = status.GetDamageEffectDef();
                        if (damage != null)
                        {
                            var entry = CreateInfoEntry(DisableEffectsParent.transform);
                            entry.SetStatusEntry(_context.View.UICommonDef, damage.DamageTypeDef, sumDamage);
                        }
                    }
                }
            }

            UpdateBodyPartInfoPanel(sumSpeed, sumWillpower, sumEndurance);

            foreach (var abilityDef in removeAbilityList)
            {
                string name = abilityDef.ViewElementDef?.DisplayName1.Localize();
                // An ability without a localized name falls back to its asset name in brackets.
                if (string.IsNullOrEmpty(name))
                    name = "[" + abilityDef.name + "]";

                var label = LocalizationManager.GetTranslation(RemoveAbilityTextKey.LocalizationKey);
                var entry = CreateInfoEntry(DisableEffectsParent.transform);
                entry.SetTextEntry(label, name);
            }

            // The title is shown only when at least one row exists under DisableEffectsParent.
            DisableEffectTitle.SetActive(DisableEffectsParent.transform.childCount > 0);

            foreach (TacticalItem item in itemSlot.GetAllDirectItems(false))
            {
                UpdateWeaponInfoPanel(item);
            }
        }

        /// <summary>
        /// Builds the panel for a single item: its name, then either the destroyed visuals for a
        /// disabled item or its weapon and body-part rows.
        /// </summary>
        private void UpdateItemInfoPanel(TacticalItem item)
        {
            if (item == null)
            {
                TargetingInfoPanel.SetActive(false);
                return;
            }

            TargetingInfoPanel.SetActive(true);

            DisableEffectTitle.SetActive(false);
            DisableEffectsParent.SetActive(false);
            DisableWeaponEffectsParent.SetActive(false);

            var itemName = item.TacticalItemDef.ViewElementDef.DisplayName1.Localize();
            UnityUtil.SetText(NameText, itemName);

            if (item.Enabled == false)
            {
                BodyPartDestroyedVisuals.SetActive(true);
                return;
            }
            else
                BodyPartDestroyedVisuals.SetActive(false);

            // Weapon rows go to the weapon list; body-part penalties go to the effects list.
            UpdateWeaponInfoPanel(item);
            UpdateBodyPartInfoPanel(item.BodyPartAspect);
        }

        /// <summary>
        /// A structural target shows only its name; no stat or effect rows are built.
        /// </summary>
        private void UpdateStructuralTargetInfoPanel(StructuralTarget structuralTarget)
        {
            if(structuralTarget == null)
            {
                TargetingInfoPanel.SetActive(false);
                return;
            }

            TargetingInfoPanel.SetActive(true);

            DisableEffectTitle.SetActive(false);
            DisableEffectsParent.SetActive(false);
            BodyPartDestroyedVisuals.SetActive(false);

            var itemName = structuralTarget.ViewElementDef.DisplayName1.Localize();
            UnityUtil.SetText(NameText, itemName);
        }

        /// <summary>
        /// Adds rows only for weapons: one per damage keyword with its value, then shots, range and
        /// action points where they apply. The parent is shown only if at least one row was added.
        /// </summary>
        private void UpdateWeaponInfoPanel(TacticalItem item)
        {
            if (item is Weapon weapon)
            {

            }
            else return;

            WeaponDef weaponDef = weapon.WeaponDef;

            // Get info
            var projectilesPerShot = 1;
            if (weaponDef.DamagePayload != null )
            {
                foreach ( DamageKeywordPair keyword in weaponDef.DamagePayload.DamageKeywords)
                {
                    var keywordString = LocalizationManager.GetTranslation(keyword.DamageKeywordDef.Visuals.DisplayName1.LocalizationKey);
                    var entry = CreateInfoEntry(DisableWeaponEffectsParent.transform, true);
                    entry.SetTextEntry(keywordString, string.Format($"{keyword.Value}"));
                }
                projectilesPerShot = weaponDef.DamagePayload.ProjectilesPerShot;
            }

            // Counts the total projectiles per attack. For example, 3 shots of a payload that
            // fires 8 projectiles gives 24; a single projectile adds no row.
            var shots = weapon.GetNumberOfShots(AttackType.Regular) * projectilesPerShot;
            if (shots > 1)
            {
                var shotsString = LocalizationManager.GetTranslation(ShotsTextKey.LocalizationKey);
                var entry = CreateInfoEntry(DisableWeaponEffectsParent.transform, true);
                entry.SetTextEntry(shotsString, string.Format($"{shots}"));
            }
            float range = weaponDef.EffectiveRange;
            var isMelee = false;
            if (weaponDef.DamagePayload != null)
            {
                isMelee = weaponDef.DamagePayload.DamageDeliveryType == DamageDeliveryType.Melee;
            }
            // Range is listed only when it is positive and the payload is not melee. A weapon
            // without a payload counts as not melee.
            if (range > 0 && !isMelee)
            {
                var rangeString = LocalizationManager.GetTranslation(RangeTextKey.LocalizationKey);
                var entry = CreateInfoEntry(DisableWeaponEffectsParent.transform, true);
                entry.SetTextEntry(rangeString + ":", string.Format($"{range}"));
            }

            // The percentage is divided by 25 and rounded: 50 gives 2, while 10 gives 0 and adds
            // no row.
            var actionPoints = Mathf.Round(weaponDef.APToUsePerc / 25f);
            if (actionPoints > 0)
            {
                var actionPointsString = LocalizationManager.GetTranslation(ActionPointsTextKey.LocalizationKey);
                var entry = CreateInfoEntry(DisableWeaponEffectsParent.transform, true);
                entry.SetTextEntry(actionPointsString + ":", string.Format($"{actionPoints}"));
            }

            DisableWeaponEffectsParent.SetActive(DisableWeaponEffectsParent.transform.childCount > 0);
        }

        /// <summary>
        /// Does nothing for an item without a body part aspect.
        /// </summary>
        private void UpdateBodyPartInfoPanel(BodyPartAspect bodyPartAspect)
        {
            if (bodyPartAspect == null)
                return;

            UpdateBodyPartInfoPanel(bodyPartAspect.Speed, bodyPartAspect.WillPower, bodyPartAspect.Endurance);
        }

        /// <summary>
        /// Each positive value becomes a penalty row with a leading minus sign; zero or negative
        /// values add nothing. The max hit points label is upper-cased.
        /// </summary>
        private void UpdateBodyPartInfoPanel(float speed, float willpower, float endurance)
        {
            if (speed > 0)
            {
                var label = LocalizationManager.GetTranslation(MoveRangeTextKey.LocalizationKey);
                var entry = CreateInfoEntry(DisableEffectsParent.transform);
                entry.SetTextEntry(label, string.Format($"-{speed}"));
            }

            if (willpower > 0)
            {
                var label = LocalizationManager.GetTranslation(WillpowerTextKey.LocalizationKey);
                var entry = CreateInfoEntry(DisableEffectsParent.transform);
                entry.SetTextEntry(label, string.Format($"-{willpower}"));
            }

            if (endurance > 0)
            {
                var label = LocalizationManager.GetTranslation(MaxHitPointsTextKey.LocalizationKey);
                var entry = CreateInfoEntry(DisableEffectsParent.transform);
                entry.SetTextEntry(label.ToUpper(), string.Format($"-{endurance}"));
            }
        }

        /// <summary>
        /// Destructible receivers are never highlighted. IHighlightable receivers are switched with
        /// the friendly flag, and any other type is logged as an error.
        /// </summary>
        private void HighlightDamageReceiver(IDamageReceiver damageReceiver, bool highlight, bool friendly = false)
        {
            if ((damageReceiver is DestructableDamageReceiver receiver))
            {
                return;
            }
            else if (damageReceiver is IHighlightable)
            {
                var highlightable = damageReceiver as IHighlightable;
                highlightable.Highlight(highlight, friendly, false);
            }
            else
            {
                Debug.LogError($"Unknown damage receiver highlighted! Type is {damageReceiver}");
            }
        }

        /// <summary>
        /// Creates the chosen prefab under parent and returns its FreeCamTargetingInfoEntry; the
        /// weapon flag selects the weapon row prefab.
        /// </summary>
        private FreeCamTargetingInfoEntry CreateInfoEntry(Transform parent, bool useWeaponPrefab = false)
        {
            var prefab = useWeaponPrefab ? DisableWeaponEffectEntryPrefab: DisableEffectEntryPrefab;
            var entry = Object.Instantiate(prefab, parent);
            return entry.GetComponent<FreeCamTargetingInfoEntry>();
        }
    }
}
