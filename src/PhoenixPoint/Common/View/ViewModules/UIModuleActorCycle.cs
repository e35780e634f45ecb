/*
 * Drives a geoscape screen that steps through a list of units, shows the selected unit's name,
 * class icons and level, builds its 3D model in the squad bay scene and opens the equip,
 * customize, progression and mutate screens for it. Awake wires the buttons and creates an empty
 * list. Init must run before any display or rotation call, because only Init caches the scene
 * objects those methods use. Selection goes through the private index-based SelectSoldier, which
 * raises OnCharacterChanged only when the unit really changes and then re-evaluates which context
 * buttons are shown and usable. DisplaySoldier and DisplayUnit are public and are not called from
 * within this class, so drawing the model is left to callers.
 */
using Base;
using Base.Core;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewControllers.Inventory;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleActorCycle : UIModuleBehavior
    {
        /// <summary>
        /// lastCharacter is the unit selected before the change and is null on a first selection or
        /// when the list was empty; initial carries the flag given to SelectSoldier, which Init
        /// sets to true.
        /// </summary>
        public delegate void CharacterChanged(GeoTacUnit lastCharacter, bool initial);

        /// <summary>
        /// Raised by RenameCharacter only after the name actually changed.
        /// </summary>
        public delegate void CharacterRenamed(GeoTacUnit character);

        [Header("Cycle Module")]
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public PhoenixGeneralButton CustomizeButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton EquipButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton ProgressButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton MutationButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton ReloadVehicle;

        [LinkableUIAsset]
        public PhoenixGeneralButton ManufactureAndReloadVehicle;

        [LinkableUIAsset]
        public PhoenixGeneralButton DismantleForMutagens;

        [LinkableUIAsset]
        public Text DismantleForMutagensResourcesText;

        [LinkableUIAsset]
        public PhoenixGeneralButton DismantleForFood;

        [LinkableUIAsset]
        public Text DismantleForFoodResourcesText;

        [LinkableUIAsset]
        public GameObject TrainingHighlight;

        [LinkableUIAsset]
        public GameObject EquipmentHighlight;

        [Header("Facility required for mutation button")]
        public PhoenixFacilityDef MutationLab;

        [LinkableUIAsset]
        public Text SoldierNameField;

        [LinkableUIAsset]
        public InputField SoldierNameEditField;

        [LinkableUIAsset]
        public ActorClassIconElement SoldierClassIconField;

        [LinkableUIAsset]
        public Text SoldierLevelField;

        [LinkableUIAsset]
        public PhoenixGeneralButton PrevActorButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton NextActorButton;

        public Sprite GoToEquipmentIcon;

        public Sprite GoToProgressionIcon;

        [Header("Character visuals")]
        [LinkableUIAsset]
        public GeoInventoryCharacterRotator CharacterRotator;

        public CharacterBuilderViewParametersDef DefaultBuilderViewParams;

        [Header("Context buttons containers")]
        [LinkableUIAsset]
        public GameObject SoldierContextButtonsContainer;

        [LinkableUIAsset]
        public GameObject VehicleContextButtonsContainer;

        [LinkableUIAsset]
        public GameObject AlienContextButtonsContainer;

        /// <summary>
        /// DisplaySoldier shows as the weapon the first equipment item whose def is an EquipmentDef
        /// without this tag.
        /// </summary>
        [Header("Hacked content - all equipment not having this tag will be shown on the soldier")]
        public ItemTypeTagDef ForbidenItemType;

        /// <summary>
        /// Scales the joystick axis into a yaw change per second: axis 1 at a 0.02 s frame with 100
        /// turns the model by 2 degrees that frame.
        /// </summary>
        public float ConsoleRotatorMultiplier = 100f;

        /// <summary>
        /// Init stores the passed list reference itself, so later edits to that list by the caller
        /// show up here.
        /// </summary>
        private List<GeoTacUnit> _characters;

        /// <summary>
        /// Can still point at a unit after the list becomes empty; CurrentGeoTacUnit hides it in
        /// that case.
        /// </summary>
        private GeoTacUnit _currentCharacter;

        /// <summary>
        /// Rig root rotation read from the scene in Init; ResetCharacterRotation restores it.
        /// </summary>
        private Quaternion _initialRotation = Quaternion.identity;

        /// <summary>
        /// Scene objects set only in Init; the display methods dereference them without checks.
        /// </summary>
        private AddonsCharacterBuilder _charBuilder;

        private Transform _emptyBay;

        private Transform _platform;

        private GeoscapeViewContext _context;

        /// <summary>
        /// Mirrors the edit field's interactable flag; Init turns it off each time.
        /// </summary>
        public bool RenameEnabled
        {
            get
            {
                return SoldierNameEditField.interactable;
            }
            set
            {
                SoldierNameEditField.interactable = value;
            }
        }

        /// <summary>
        /// Null when no unit is selected or the current unit is not a GeoCharacter.
        /// </summary>
        public GeoCharacter CurrentCharacter => CurrentGeoTacUnit as GeoCharacter;

        /// <summary>
        /// Returns null for an empty list even if _currentCharacter still holds a unit.
        /// </summary>
        public GeoTacUnit CurrentGeoTacUnit
        {
            get
            {
                if (_characters == null || _characters.Count == 0)
                {
                    return null;
                }

                return _currentCharacter;
            }
        }

        /// <summary>
        /// Only GeoCharacter entries; this is the set handed to the screens opened by the GoTo
        /// methods.
        /// </summary>
        public IEnumerable<GeoCharacter> Characters => _characters.OfType<GeoCharacter>();

        public Transform ConstructedCharacterTransform => _charBuilder.transform;

        public event CharacterChanged OnCharacterChanged;

        public event CharacterRenamed OnCharacterRenamed;

        /// <summary>
        /// Handlers are subscribed once here. The empty list lets CurrentGeoTacUnit and the button
        /// logic run before Init without a null list.
        /// </summary>
        public void Awake()
        {
            PrevActorButton.PointerClicked += PrevSoldier;
            NextActorButton.PointerClicked += NextSoldier;
            CustomizeButton.PointerClicked += GoToCustomizationScreen;
            EquipButton.PointerClicked += GoToEquipmetScreen;
            ProgressButton.PointerClicked += GoToProgressionScreen;
            MutationButton.PointerClicked += GoToMutateScreen;
            _characters = new List<GeoTacUnit>();

            EquipmentHighlight.SetActive(false);
            TrainingHighlight.SetActive(false);
        }

        /// <summary>
        /// Builds a new GeoTacUnit list, so the caller's list is not the one stored.
        /// </summary>
        public void Init(List<GeoCharacter> characters, GeoTacUnit initialCharacter, GeoscapeViewContext context)
        {
            Init(characters.OfType<GeoTacUnit>().ToList(), initialCharacter, context);
        }

        /// <summary>
        /// Scene references are cached before the selection step so code run from
        /// OnCharacterChanged during Init can already use the display and rotation methods.
        /// </summary>
        public void Init(List<GeoTacUnit> characters, GeoTacUnit initialCharacter, GeoscapeViewContext context)
        {
            RenameEnabled = false;

            _context = context;
            // Passing true also finds the builder while it is inactive, as DisplaySoldier and
            // DisplayUnit leave it when given null.
            _charBuilder = _context.Level.SceneReferences.SquadBay.GetComponentInChildren<AddonsCharacterBuilder>(true);
            // The second child of the squad bay is the placeholder shown instead of the model when
            // there is no unit to display.
            _emptyBay = _context.Level.SceneReferences.SquadBay.transform.GetChild(1);
            _platform = _context.Level.SceneReferences.CharBuilderPlatform;
            CharacterRotator.CharacterRoot = _context.Level.SceneReferences.CharRigRoot;
            _initialRotation = _context.Level.SceneReferences.CharRigRootDefaultRotation;

            _characters = characters;
            var shouldShowCharacterText = initialCharacter != null;
            SoldierNameField.gameObject.SetActive(shouldShowCharacterText);
            SoldierNameEditField.gameObject.SetActive(shouldShowCharacterText);
            SoldierClassIconField.gameObject.SetActive(shouldShowCharacterText);
            SoldierLevelField.gameObject.SetActive(shouldShowCharacterText);

            // initialCharacter must be in the list: IndexOf returns -1 otherwise and the list
            // indexer throws.
            if (shouldShowCharacterText)
            {
                SelectSoldier(initialCharacter, initial: true);
            }
            else
            {
                // No selection means no OnCharacterChanged is raised and the info fields are not
                // refreshed.
                _currentCharacter = null;
            }

            // With no current unit, isHuman stays false, so the per-character buttons are disabled
            // while prev/next follow the list size.
            SetContextButtonsBasedOnType();

            // Both checks read members of the faction without a null check, so the viewer faction
            // must be a GeoPhoenixFaction.
            var phoenixFaction = _context.ViewerFaction as GeoPhoenixFaction;
            CheckIsMutationIsAvailable(phoenixFaction);
            CheckForAlienActionsAvailability(phoenixFaction);
        }

        /// <summary>
        /// The unit must be in the list; otherwise the index is -1 and selection throws.
        /// </summary>
        public void SelectSoldier(GeoTacUnit character, bool initial = false)
        {
            var index = _characters.IndexOf(character);
            SelectSoldier(index, initial);
        }

        public void NextSoldier()
        {
            // Uses CurrentGeoTacUnit, so non-GeoCharacter units are found as well; the rotate
            // helper then decides which index is chosen.
            var index = _characters.IndexOf(CurrentGeoTacUnit);
            index = index.IncRotate(_characters.Count);
            SelectSoldier(index);
        }

        public void PrevSoldier()
        {
            // Same as NextSoldier but stepping backwards through the list.
            var index = _characters.IndexOf(CurrentGeoTacUnit);
            index = index.DecRotate(_characters.Count);
            SelectSoldier(index);
        }

        private void SelectSoldier(int characterIndex, bool initial = false)
        {
            // Read through the property so an empty list counts as having no previous unit.
            var lastCharacter = CurrentGeoTacUnit;
            _currentCharacter = _characters[characterIndex];
            // Reselecting the same unit skips the refresh and the event, but the buttons are still
            // re-evaluated below.
            if (lastCharacter != CurrentGeoTacUnit)
            {
                CharacterChangedHandler(lastCharacter, initial);
            }

            SetContextButtonsBasedOnType();
        }

        public void GoToEquipmetScreen()
        {
            // Pushed on top of the state stack, so this screen stays underneath; the target screen
            // receives only the GeoCharacter entries.
            _context.View.ToEquipSoldierState(CurrentCharacter, Characters, StateStackAction.PushOnTop);
        }

        public void GoToCustomizationScreen()
        {
            _context.View.ToCustomizeSoldierState(CurrentCharacter, Characters, StateStackAction.PushOnTop);
        }

        public void GoToProgressionScreen()
        {
            _context.View.ToCharacterProgressionState(CurrentCharacter, Characters, StateStackAction.PushOnTop);
        }

        public void GoToMutateScreen()
        {
            _context.View.ToMutateState(CurrentCharacter, Characters, StateStackAction.PushOnTop);
        }

        /// <summary>
        /// Expects a current unit: the name is always read, from the GeoCharacter if there is one
        /// and otherwise from the plain unit.
        /// </summary>
        public void RefreshSoldierInfo()
        {
            if (CurrentCharacter == null)
            {
                SoldierNameField.text = CurrentGeoTacUnit.GetName();
                SoldierNameEditField.enabled = true;
                SoldierNameEditField.text = CurrentGeoTacUnit.GetName();
            }
            else
            {
                SoldierNameField.text = CurrentCharacter.GetName();
                SoldierNameEditField.enabled = true;
                SoldierNameEditField.text = CurrentCharacter.GetName();
            }

            // Class icons and level exist only for GeoCharacters; the level is blank for other
            // units or when LevelProgression is null.
            if (CurrentCharacter != null)
            {
                var geoCharacter = CurrentCharacter;
                SoldierClassIconField.SetClassIcons(geoCharacter.GetClassViewElementDefs());
                if (geoCharacter.LevelProgression != null)
                {
                    SoldierLevelField.text = geoCharacter.LevelProgression.Level.ToString();
                }
                else
                {
                    SoldierLevelField.text = string.Empty;
                }
            }
            else
            {
                SoldierLevelField.text = string.Empty;
            }
        }

        public void HideSoldier()
        {
        }

        /// <summary>
        /// Null hides the builder and shows the empty bay. Otherwise the model's tags follow the
        /// character, and the addons are rebuilt only when the armour or weapon set differs from
        /// what the builder already shows or an attachment was found.
        /// </summary>
        public void DisplaySoldier(GeoCharacter character, bool resetAnimation, bool addWeapon = true, bool showHelmet = true)
        {
            if (character == null)
            {
                _charBuilder.gameObject.SetActive(false);
                _emptyBay.gameObject.SetActive(true);
                return;
            }

            _charBuilder.gameObject.SetActive(true);
            _emptyBay.gameObject.SetActive(false);

            bool attachmentFound = false;
            // attachmentFound comes back from DisplayCharacter and forces a rebuild below even
            // when the addon sets match.
            TacActorAnimActions acts = CommonCharacterUtils.DisplayCharacter(_charBuilder, character.ClassDef, out attachmentFound);
            // Tags are cleared and then refilled from the freshly refreshed character tags, so
            // none from a previous character remain.
            _charBuilder.AddonsManager.GameTags.Clear();
            character.RefreshTags();
            _charBuilder.AddonsManager.GameTags.AddRange(character.GameTags, GameTagAddMode.ErrorOnExistingExclusive);
            EquipmentDef weapon = null;
            if (addWeapon)
            {
                // Null entries and non-EquipmentDef items are skipped; a null EquipmentItems
                // collection leaves weapon null.
                weapon = character.EquipmentItems?
                    .Select((GeoItem p) => p?.ItemDef as EquipmentDef)
                    .FirstOrDefault(p => p != null && !p.Tags.Contains(ForbidenItemType));
            }
            var addons = character.ArmourItems.Select(s => s.ItemDef).ToList();

            // Drops armour that binds to the Head or HeadAttachment slot, so the helmet is not
            // drawn.
            if (!showHelmet)
            {
                addons = character.ArmourItems.Where(p => !IsHelmetOrAttachment(p)).Select(p => p.ItemDef).ToList();
            }

            if (weapon != null)
            {
                addons.Add(weapon);
            }

            // Compared as sets both ways: builder {A, B, W} and new {A, B, W} give two empty
            // differences and return early, while a new weapon W2 gives addAddons {W2} and a
            // rebuild. The early return also skips the placement update at the end.
            var addAddons = addons.Except(_charBuilder.Addons);
            if (!_charBuilder.Addons.Except(addons).Any() && !addAddons.Any() && !attachmentFound)
            {
                if (resetAnimation)
                {
                    CommonCharacterUtils.ResetCharacterAnimation(_charBuilder);
                }

                return;
            }

            // Rebuilt without the weapon, which RebuildCharacter takes as its own argument.
            var addonsList = character.ArmourItems.Select(p => p.ItemDef);

            if (!showHelmet)
            {
                addonsList = character.ArmourItems.Where(p => !IsHelmetOrAttachment(p)).Select(p => p.ItemDef).ToList();
            }

            CommonCharacterUtils.RebuildCharacter(_charBuilder, addonsList, weapon);
            CommonCharacterUtils.UpdateCharacterAnimation(_charBuilder, acts, weapon);
            if (resetAnimation)
            {
                CommonCharacterUtils.ResetCharacterAnimation(_charBuilder);
            }

            // Placement and scale come from the class's view parameters, or from
            // DefaultBuilderViewParams when the class has none.
            if (character.ClassDef.ClassViewElementDef.BuilderViewParamDef == null)
            {
                _charBuilder.transform.localPosition = DefaultBuilderViewParams.ObjectWorldPosition;
                _charBuilder.transform.localScale = DefaultBuilderViewParams.ObjectScale;
                _platform.localScale = DefaultBuilderViewParams.PlatformScale;
            }
            else
            {
                _charBuilder.transform.localPosition = character.ClassDef.ClassViewElementDef.BuilderViewParamDef.ObjectWorldPosition;
                _charBuilder.transform.localScale = character.ClassDef.ClassViewElementDef.BuilderViewParamDef.ObjectScale;
                _platform.localScale = character.ClassDef.ClassViewElementDef.BuilderViewParamDef.PlatformScale;
            }
        }

        /// <summary>
        /// Unlike DisplaySoldier, this always rebuilds, never attaches a weapon and leaves the
        /// builder's tags empty; only GeoCharacters get their armour rebuilt.
        /// </summary>
        public void DisplayUnit(GeoTacUnit unit, bool resetAnimation)
        {
            if (unit == null)
            {
                _charBuilder.gameObject.SetActive(false);
                _emptyBay.gameObject.SetActive(true);
                return;
            }

            _charBuilder.gameObject.SetActive(true);
            _emptyBay.gameObject.SetActive(false);

            bool attachmentFound = false;
            var acts = CommonCharacterUtils.DisplayCharacter(_charBuilder, unit.ClassDef, out attachmentFound);
            _charBuilder.AddonsManager.GameTags.Clear();

            var geoCharacter = unit as GeoCharacter;

            if (geoCharacter != null)
            {
                var addons = geoCharacter.ArmourItems.Select(s => s.ItemDef);
                CommonCharacterUtils.RebuildCharacter(_charBuilder, addons, null);
            }

            CommonCharacterUtils.UpdateCharacterAnimation(_charBuilder, acts, null);
            if (resetAnimation)
            {
                CommonCharacterUtils.ResetCharacterAnimation(_charBuilder);
            }

            if (unit.ClassDef.ClassViewElementDef.BuilderViewParamDef == null)
            {
                _charBuilder.transform.localPosition = DefaultBuilderViewParams.ObjectWorldPosition;
                _charBuilder.transform.localScale = DefaultBuilderViewParams.ObjectScale;
                _platform.localScale = DefaultBuilderViewParams.PlatformScale;
            }
            else
            {
                _charBuilder.transform.localPosition = unit.ClassDef.ClassViewElementDef.BuilderViewParamDef.ObjectWorldPosition;
                _charBuilder.transform.localScale = unit.ClassDef.ClassViewElementDef.BuilderViewParamDef.ObjectScale;
                _platform.localScale = unit.ClassDef.ClassViewElementDef.BuilderViewParamDef.PlatformScale;
            }
        }

        /// <summary>
        /// Works only on GeoCharacters; an unchanged name causes no rename and no event.
        /// </summary>
        public void RenameCharacter(string name)
        {
            var character = CurrentCharacter;
            if (character != null && character.GetName() != name)
            {
                character.Rename(name);
                this.OnCharacterRenamed?.Invoke(character);
            }
        }

        /// <summary>
        /// Needs a ButtonTabbingController on this same object.
        /// </summary>
        public void SetTabbingMode(PhoenixGeneralButton button)
        {
            GetComponent<ButtonTabbingController>().SelectedButton = button;
        }

        /// <summary>
        /// Next and previous react only to Pressed events and still return false; the joystick axis
        /// branch runs only for events that are not Pressed, and it is the only case that returns
        /// true.
        /// </summary>
        public bool OnInputEvent(InputEvent ev)
        {
            if (ev.Type == InputEventType.Pressed)
            {
                if (ev.Name == "NextCharacter")
                {
                    NextSoldier();
                    Debug.Log("NextCharacter");
                }
                else if (ev.Name == "PrevCharacter")
                {
                    PrevSoldier();
                    Debug.Log("PrevCharacter");
                }
            }
            else if (ev.Name == "Joystick Scroll Horizontal")
            {
                RotateCharacter(ev.AxisValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns only around the vertical axis and scales by Time.deltaTime, so the turn speed does
        /// not depend on frame rate; a positive axis value lowers the yaw.
        /// </summary>
        public void RotateCharacter(float axisValue)
        {
            if (CharacterRotator?.CharacterRoot == null)
            {
                return;
            }

            var q = CharacterRotator.CharacterRoot.rotation;
            var angles = q.eulerAngles;
            var endValue = Quaternion.Euler(angles.x, angles.y - axisValue * Time.deltaTime * ConsoleRotatorMultiplier, angles.z);
            CharacterRotator.CharacterRoot.rotation = endValue;
        }

        /// <summary>
        /// Does nothing until Init has set CharacterRoot.
        /// </summary>
        public void ResetCharacterRotation()
        {
            if (CharacterRotator?.CharacterRoot == null)
            {
                return;
            }

            CharacterRotator.CharacterRoot.rotation = _initialRotation;
        }

        /// <summary>
        /// Container visibility changes only when a unit is selected; the vehicle container is
        /// always hidden here, and the alien container shows for alien classes that are not mutogs.
        /// </summary>
        public void SetContextButtonsBasedOnType()
        {
            bool isHuman = false;
            if (CurrentGeoTacUnit != null)
            {
                isHuman = CurrentGeoTacUnit.ClassDef.CheckIsHuman();
                SoldierContextButtonsContainer.gameObject.SetActive(isHuman);
                VehicleContextButtonsContainer.gameObject.SetActive(false);
                AlienContextButtonsContainer.gameObject.SetActive(CurrentGeoTacUnit.ClassDef.CheckIsAlien() && !CurrentGeoTacUnit.ClassDef.CheckIsMutog());
            }

            // Prev/next stay usable whenever the list has any unit, while the screen-opening
            // buttons need a human current unit.
            var isInteractable = _characters.Count > 0;
            SetButtonInteractability(PrevActorButton, isInteractable);
            SetButtonInteractability(NextActorButton, isInteractable);
            SetButtonInteractability(ProgressButton, isHuman);
            SetButtonInteractability(EquipButton, isHuman);
            SetButtonInteractability(CustomizeButton, isHuman);
            SetButtonInteractability(MutationButton, isHuman);
        }

        /// <summary>
        /// Looks across every base for a facility of the MutationLab def that is functioning; the
        /// button shows if one exists or when GameUtl.AllUnlocked is set.
        /// </summary>
        private void CheckIsMutationIsAvailable(GeoPhoenixFaction phoenixFaction)
        {
            bool found = false;
            foreach (GeoPhoenixBase phoenixBase in phoenixFaction.Bases)
            {
                foreach (GeoPhoenixFacility phoenixFacility in phoenixBase.Layout.Facilities)
                {
                    if (phoenixFacility.Def == MutationLab && phoenixFacility.State == GeoPhoenixFacility.FacilityState.Functioning)
                    {
                        found = true;
                        break;
                    }
                }
            }

            MutationButton.gameObject.SetActive(GameUtl.AllUnlocked || found);
        }

        /// <summary>
        /// Each dismantle button shows when its harvest option is unlocked for the faction or when
        /// GameUtl.AllUnlocked is set.
        /// </summary>
        private void CheckForAlienActionsAvailability(GeoPhoenixFaction phoenixFaction)
        {
            bool iaSupplies = phoenixFaction.HarvestAliensForSuppliesUnlocked;
            bool iaMutagens = phoenixFaction.HarvestAliensForMutagensUnlocked;

            DismantleForFood.gameObject.SetActive(GameUtl.AllUnlocked || iaSupplies);
            DismantleForMutagens.gameObject.SetActive(GameUtl.AllUnlocked || iaMutagens);
        }

        private void CharacterChangedHandler(GeoTacUnit lastCharacter, bool initial)
        {
            // Without the name field, neither the info refresh nor the OnCharacterChanged event
            // happens.
            if (SoldierNameField == null)
            {
                return;
            }

            RefreshSoldierInfo();
            if (this.OnCharacterChanged != null)
            {
                this.OnCharacterChanged(lastCharacter, initial);
            }
        }

        private void SetButtonInteractability(PhoenixGeneralButton button, bool isInteractable)
        {
            button.SetInteractable(isInteractable);
            // Animations are reset after the interactable change so the button's look matches its
            // new state.
            button.ResetButtonAnimations();
        }

        private bool IsHelmetOrAttachment(GeoItem armorItem)
        {
            // Binds whose required slot is not an ItemSlotDef are ignored; a single head or
            // head-attachment slot is enough to count.
            foreach (var slotBind in armorItem.ItemDef.RequiredSlotBinds)
            {
                var itemDef = slotBind.RequiredSlot as ItemSlotDef;
                if (itemDef == null)
                {
                    continue;
                }

                if (itemDef.SlotName == "Head" || itemDef.SlotName == "HeadAttachment")
                {
                    return true;
                }
            }

            return false;
        }
    }
}
