/*
 * Runs the geoscape mutation screen for one soldier at a time. It fills each child mutation
 * section with the mutation-tagged item defs bound to that section's slot, then gives the sections
 * the mutagen count and the character context. A click previews a mutation by writing a recomputed
 * item list onto the character and redrawing the soldier through the actor-cycle module. Applying
 * it commits the preview, charges the wallet and makes the preview the new baseline in
 * CharacterOriginalItems, which is what gets restored when a preview is dropped or the soldier
 * changes. Init must run first, since it creates both item lists.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleMutate : UIModuleBehavior
    {
        [LinkableUIAsset] public Text MutagensAvailableValue;
        [LinkableUIAsset] public Text MutationsAvailableValue;
        [LinkableUIAsset] public UIMutationTooltip MutationTooltip;

        /// <summary>
        /// Localized template whose "{0}" and "{1}" placeholders InitCharacterInfo replaces with
        /// the mutation count and MAX_MUTATIONS.
        /// </summary>
        public LocalizedTextBind XoutOfY;
        
        /// <summary>
        /// Keyed by each section's SlotForMutation and rebuilt by InitPossibleMutations.
        /// </summary>
        private Dictionary<AddonSlotDef, UIModuleMutationSection> _mutationSections = new Dictionary<AddonSlotDef, UIModuleMutationSection>();

        private GeoscapeViewContext _context;

        private GeoCharacter _currentCharacter;
        private int _currentCharacterMutations;

        /// <summary>
        /// Mutation whose tooltip is showing, so a hover-out from a different slot can be ignored.
        /// </summary>
        private ItemDef _mutationHovered;

        /// <summary>
        /// Sections accept a new mutation only while the character's count is below this cap.
        /// </summary>
        private const int MAX_MUTATIONS = 2;

        /// <summary>
        /// The character's armour items when it was selected or when a mutation was last applied;
        /// every preview reverts to this set.
        /// </summary>
        public List<GeoItem> CharacterOriginalItems { get; private set; }
        public List<GeoItem> CharacterCurrentItems { get; private set; }

        private UIModuleActorCycle _actorCycleModule;
        
        /// <summary>
        /// Sections must be registered and filled before the mutagen count and the first character
        /// reach them. _currentCharacter is nulled so OnNewCharacter has no previous character to
        /// revert.
        /// </summary>
        public void Init(GeoscapeViewContext context, UIModuleActorCycle actorCycleModule)
        {
            _context = context;
            _actorCycleModule = actorCycleModule;
            _currentCharacter = null;
            CharacterOriginalItems = new List<GeoItem>();
            CharacterCurrentItems = new List<GeoItem>();
            
            InitPossibleMutations();
            InitCurrentMutagens();

            OnNewCharacter(actorCycleModule.CurrentCharacter);

            MutationTooltip.HideStats();
        }

        /// <summary>
        /// Writes the baseline back onto the character, dropping any previewed mutation; a
        /// character must already be set.
        /// </summary>
        public void RevertUnconfirmedChanges()
        {
            _currentCharacter.SetItems(CharacterOriginalItems);
        }

        /// <summary>
        /// The previous soldier's preview is reverted before switching, so an unconfirmed mutation
        /// never stays on the soldier being left. The baseline is taken from ArmourItems only. Each
        /// section then loses its pick and gets a new ItemContext, which its unlock-requirement
        /// checks use.
        /// </summary>
        public void OnNewCharacter(GeoCharacter newCharacter)
        {
            if (_currentCharacter != null)
            {
                RevertUnconfirmedChanges();
            }

            _currentCharacter = newCharacter;
            CharacterOriginalItems.Clear();
            CharacterOriginalItems.AddRange(_currentCharacter.ArmourItems);

            InitCharacterInfo();

            ItemContext currentContext = new ItemContext(newCharacter, _context.ViewerFaction, null);
            foreach (var mutationSection in _mutationSections)
            {
                mutationSection.Value.UnselectAllMutations();
                mutationSection.Value.ClearMutationSelection();
                mutationSection.Value.SetContext(currentContext);
            }
        }

        public void OnMutationHover(UIModuleMutationsSlot slotHovered, UIModuleMutationSection owningSection)
        {
            _mutationHovered = slotHovered.Mutation;
            MutationTooltip.ShowStats(slotHovered);
        }

        /// <summary>
        /// A late hover-out from the previous slot would otherwise hide the tooltip that the newly
        /// hovered slot just opened.
        /// </summary>
        public void OnMutationHoverOut(UIModuleMutationsSlot slotHovered, UIModuleMutationSection owningSection)
        {
            if (slotHovered.Mutation != _mutationHovered)
            {
                return;
            }

            _mutationHovered = null;
            MutationTooltip.HideStats();
        }

        /// <summary>
        /// Only one section may hold a pick, so all the others are cleared first. The preview is
        /// always built from the baseline, not from the current items, so clicking several
        /// mutations in turn never stacks them. A null from CanSwapItem means no swap: the method
        /// returns with CharacterCurrentItems empty and the character untouched.
        /// </summary>
        public void OnMutationClicked(UIModuleMutationsSlot slotClicked, UIModuleMutationSection owningSection)
        {
            foreach (var mutationSection in _mutationSections)
            {
                if (mutationSection.Value != owningSection)
                {
                    mutationSection.Value.ClearMutationSelection();
                }
            }

            CharacterCurrentItems.Clear();

            AddonsManagerDef addonsManagerDef = _currentCharacter.ClassDef.GetAddonsMangerDef();
            List<ItemDef> itemsAfterSwitching = CommonCharacterUtils.CanSwapItem(addonsManagerDef, slotClicked.Mutation,
                CharacterOriginalItems.Select(s => s.ItemDef).ToList(), null, false);
            if (itemsAfterSwitching == null)
            {
                return;
            }

            // Original items whose def appears in the list returned by CanSwapItem are left out,
            // and every other original item is carried into the preview.
            foreach (var item in CharacterOriginalItems)
            {
                if (itemsAfterSwitching.Contains(item.ItemDef))
                {
                    continue;
                }

                CharacterCurrentItems.Add(item);
            }

            GeoItem mutation = new GeoItem(slotClicked.Mutation, 1);
            CharacterCurrentItems.Add(mutation);

            _currentCharacter.SetItems(CharacterCurrentItems);

            _actorCycleModule.DisplaySoldier(_currentCharacter, false);
        }

        /// <summary>
        /// Called by a section when its picked slot is clicked again. Every section's pick is
        /// dropped and the baseline is restored on the character.
        /// </summary>
        public void ClearMutation()
        {
            foreach (var mutationSection in _mutationSections)
            {
                mutationSection.Value.ClearMutationSelection();
            }

            CharacterCurrentItems.Clear();

            _currentCharacter.SetItems(CharacterOriginalItems);

            _actorCycleModule.DisplaySoldier(_currentCharacter, false);
        }

        /// <summary>
        /// Displaced items are worked out against the old baseline before CharacterOriginalItems
        /// becomes the preview set. The refreshes run last, so the sections see the new wallet
        /// value and the new mutation count.
        /// </summary>
        public void OnMutationApplied(ItemDef mutationApplied, UIModuleMutationSection owningSection)
        {
            // Items that are in the baseline but not in the preview go back to faction storage,
            // except mutation-tagged ones.
            foreach (var itemNoLongerEquiped in CharacterOriginalItems.Except(CharacterCurrentItems))
            {
                GameTagDef anuMutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
                if (!itemNoLongerEquiped.ItemDef.Tags.Contains(anuMutationTag))
                {
                    _context.ViewerFaction.ItemStorage.AddItem(itemNoLongerEquiped);
                }
            }

            // When LoseHandOnEquip flags the mutation, the character's equipment is split.
            // One-handed items are passed to SetItems alongside the preview set. Items needing
            // more than one hand are returned to faction storage unless they are mutation-tagged.
            if (CommonCharacterUtils.LoseHandOnEquip(mutationApplied))
            {
                List<GeoItem> equipmentItemsToRemove = new List<GeoItem>();
                List<GeoItem> armorItemsToRemove = new List<GeoItem>();
                foreach (var item in _currentCharacter.EquipmentItems)
                {
                    if (item.ItemDef.HandsToUse > 1)
                    {
                        armorItemsToRemove.Add(item);
                    }
                    else
                    {
                        equipmentItemsToRemove.Add(item);
                    }
                }

                _currentCharacter.SetItems(CharacterCurrentItems, equipmentItemsToRemove);

                foreach (var item in armorItemsToRemove)
                {
                    GameTagDef anuMutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
                    if (!item.ItemDef.Tags.Contains(anuMutationTag))
                    {
                        _context.ViewerFaction.ItemStorage.AddItem(item);
                    }
                }
            }

            _context.ViewerFaction.Wallet.Take(mutationApplied.ManufacturePrice, OperationReason.Purchase);

            CharacterOriginalItems.Clear();
            CharacterOriginalItems.AddRange(CharacterCurrentItems);

            // Only an owner that is a GeoPhoenixFaction has its preferred loadout updated from the
            // character.
            GeoPhoenixFaction faction = _currentCharacter.Faction as GeoPhoenixFaction;
            if (faction != null)
            {
                faction.UpdatePreferredLoadout(_currentCharacter);
            }

            InitCurrentMutagens();
            InitCharacterInfo();
        }
        
        /// <summary>
        /// Returns true as soon as one section consumes the cancel by dropping its pick; false
        /// means no section had a pick.
        /// </summary>
        public bool OnCancelInputHandler()
        {
            foreach (var mutationSection in _mutationSections)
            {
                if (mutationSection.Value.HandleCancelInput())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each section is reset first and only then marked with the mutation it already holds; the
        /// reverse order would wipe the marks. Example: one mutation gives a count of 1, so
        /// sections may still add, "{0}" becomes 1, "{1}" becomes 2 and no warning shows. At 2,
        /// sections holding no mutation stop accepting one and the warning turns on.
        /// </summary>
        private void InitCharacterInfo()
        {
            _currentCharacterMutations = 0;
            GameTagDef anuMutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
            foreach (var item in _currentCharacter.ArmourItems)
            {
                if (item.ItemDef.Tags.Contains(anuMutationTag))
                {
                    _currentCharacterMutations++;
                }
            }

            foreach (var mutationSection in _mutationSections)
            {
                mutationSection.Value.ResetContainer(_currentCharacterMutations < MAX_MUTATIONS);
            }

            foreach (var item in _currentCharacter.ArmourItems)
            {
                if (!item.ItemDef.Tags.Contains(anuMutationTag))
                {
                    continue;
                }
                
                // A mutation bound to several slots marks every section it maps to.
                foreach (var requiredSlot in item.ItemDef.RequiredSlotBinds)
                {
                    if (_mutationSections.ContainsKey(requiredSlot.RequiredSlot))
                    {
                        _mutationSections[requiredSlot.RequiredSlot].SetMutationUsed(item.ItemDef);
                    }
                }
            }

            string localizedMutateString = XoutOfY.Localize();
            localizedMutateString = localizedMutateString.Replace("{0}", _currentCharacterMutations.ToString());
            localizedMutateString = localizedMutateString.Replace("{1}", MAX_MUTATIONS.ToString());
            MutationsAvailableValue.text = localizedMutateString;
            
            MutationsAvailableValue.GetComponent<UIColorController>().SetWarningActive(MAX_MUTATIONS <= _currentCharacterMutations);
        }

        /// <summary>
        /// If two sections share a SlotForMutation, the later one replaces the earlier in the
        /// dictionary and is the only one filled, but InitView still runs on every component found.
        /// Defs without a ViewElementDef are skipped because slots and previews read their icon and
        /// texts. InitView runs last, so each section sizes its container from the filled list.
        /// </summary>
        private void InitPossibleMutations()
        {
            if (_mutationSections.Any())
            {
                _mutationSections.Clear();
            }

            UIModuleMutationSection[] mutationSectionComponents = GetComponentsInChildren<UIModuleMutationSection>();
            foreach (var mutationSection in mutationSectionComponents)
            {
                _mutationSections[mutationSection.SlotForMutation] = mutationSection;
                _mutationSections[mutationSection.SlotForMutation].PossibleMutations.Clear();
            }

            GameTagDef mutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
            List<ItemDef> mutations = GameUtl.GameComponent<DefRepository>().GetAllDefs<ItemDef>()
                .Where(p => p.Tags.Contains(mutationTag) && p.ViewElementDef != null).ToList();
            foreach (var mutation in mutations)
            {
                foreach (var requiredSlot in mutation.RequiredSlotBinds)
                {
                    if (_mutationSections.ContainsKey(requiredSlot.RequiredSlot))
                    {
                        _mutationSections[requiredSlot.RequiredSlot].PossibleMutations.Add(mutation);
                    }
                }
            }

            foreach (var section in mutationSectionComponents)
            {
                section.InitView(this);
            }
        }

        /// <summary>
        /// The viewer faction's mutagen total is truncated to an int, and every section gets that
        /// same number for its affordability checks.
        /// </summary>
        private void InitCurrentMutagens()
        {
            int available = (int) _context.ViewerFaction.Wallet[ResourceType.Mutagen].Value;
            MutagensAvailableValue.text = available.ToString();

            foreach (var mutationSection in _mutationSections)
            {
                mutationSection.Value.SetMutagensAvailable(available);
            }
        }
    }
}
