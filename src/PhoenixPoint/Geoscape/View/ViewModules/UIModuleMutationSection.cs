/*
 * Runs one body slot's row of mutation buttons. It picks a three- or six-slot container and hands
 * it the mutations assigned by UIModuleMutate. It keeps slot markers, cost texts, the preview
 * panel and the mutate button in step with three values: the applied mutation, whether a new one
 * may be added, and the mutagen count. Hovers and clicks go from the slots through this section's
 * events to the parent module, which previews or commits items on the character and calls back
 * through ResetContainer, SetMutationUsed, SetMutagensAvailable and SetContext to refresh the row.
 * Slots whose unlock requirements fail for the current context are drawn locked and ignore clicks.
 */
using System.Collections.Generic;
using Base.Core;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleMutationSection : UIModuleBehavior
    {
        [LinkableUIAsset] public Image PreviewImage;
        public Sprite PreviewSprite;
        public Sprite LockedMutationSprite;
        public Image PreviewSideBar;
        [LinkableUIAsset] public Button MutateButton;
        [LinkableUIAsset] public Localize MutationNameLoc;
        [LinkableUIAsset] public Localize MutationDescriptionLoc;
        [LinkableUIAsset] public UIModuleMutationsContainer Container3;
        [LinkableUIAsset] public UIModuleMutationsContainer Container6;
        public ItemSlotDef SlotForMutation;

        /// <summary>
        /// Filled by UIModuleMutate before InitView; its count decides which container is shown.
        /// </summary>
        [HideInInspector] public List<ItemDef> PossibleMutations;

        /// <summary>
        /// Slot picked but not yet applied; null when nothing is picked.
        /// </summary>
        private UIModuleMutationsSlot _selectedMutationSlot;
        /// <summary>
        /// Mutation the character already has in this slot, or null.
        /// </summary>
        private ItemDef _mutationUsed;
        /// <summary>
        /// False once the character has reached the mutation cap; a section that already holds a
        /// mutation still accepts swaps.
        /// </summary>
        private bool _canAddMutation;
        private int _mutagensAvailable;
        private UIModuleMutate _parentModule;

        private ItemContext _context;

        public UIModuleMutationsContainer CurrentContainer { get; private set; }

        /// <summary>
        /// More than three mutations selects Container6, otherwise Container3; with 4 mutations
        /// Container6 shows and Container3 stays hidden. The events are passed as their current
        /// delegates, so a handler added after this call does not reach the slots.
        /// </summary>
        public void InitView(UIModuleMutate parentModule)
        {
            _parentModule = parentModule;
            Container3.gameObject.SetActive(false);
            Container6.gameObject.SetActive(false);

            if (PossibleMutations.Count > 3)
            {
                CurrentContainer = Container6;
            }
            else
            {
                CurrentContainer = Container3;
            }

            CurrentContainer.gameObject.SetActive(true);
            CurrentContainer.InitView(PossibleMutations, OnHoverMutationEvent, OnHoverOutMutationEvent, OnClickMutationEvent);

            SetPreviewMutation(_mutationUsed);
        }

        /// <summary>
        /// Re-selecting the picked slot runs the toggle-off path in SelectMutation, which also
        /// restores the parent's baseline.
        /// </summary>
        public bool HandleCancelInput()
        {
            if (_selectedMutationSlot != null)
            {
                SelectMutation(_selectedMutationSlot);
                return true;
            }

            return false;
        }

        #region events
        
        public delegate void MutationActionHandler(UIModuleMutationsSlot mutation);
        public event MutationActionHandler OnHoverMutationEvent;
        public event MutationActionHandler OnHoverOutMutationEvent;
        public event MutationActionHandler OnClickMutationEvent;

        // ReSharper disable once UnusedMember.Global
        private void Awake()
        {
            // Clicks go through SelectMutation so this section's pick and display update before
            // the parent is told.
            OnHoverMutationEvent += (slot) => { OnMutationHover(slot); };
            OnHoverOutMutationEvent += (slot) => { OnMutationHoverOut(slot); };
            OnClickMutationEvent += (slot) => { SelectMutation(slot); };
            MutateButton.onClick.AddListener(ApplyMutation);
        }
        
        private void OnMutationHover(UIModuleMutationsSlot slot)
        {
            _parentModule.OnMutationHover(slot, this);
        }

        private void OnMutationHoverOut(UIModuleMutationsSlot slot)
        {
            _parentModule.OnMutationHoverOut(slot, this);
        }

        /// <summary>
        /// Works as a toggle: clicking the picked slot again unpicks it and asks the parent to
        /// restore the baseline, while any other unlocked slot becomes the pick. Clicks are ignored
        /// when the section is full and holds nothing, or when the slot's unlock requirements fail.
        /// SenderItem is set on the shared context before each check so that the requirement is
        /// evaluated for that slot's item.
        /// </summary>
        private void SelectMutation(UIModuleMutationsSlot slot)
        {
            ButtonTabbingController buttonController = CurrentContainer.GetComponent<ButtonTabbingController>();

            if (!_canAddMutation && _mutationUsed == null)
            {
                buttonController.SelectedButton = null;
                return;
            }

            if (_context != null && slot.Mutation.UnlockRequirements != null)
            {
                _context.SenderItem = slot.Mutation;
                if (!slot.Mutation.UnlockRequirements.IsRequirementMet(_context))
                {
                    return;
                }
            }

            bool canAffordMutation = CanAffordMutation(slot.Mutation);

            // ClearMutation calls ClearMutationSelection on every section, this one included, but
            // _selectedMutationSlot is already null here, so SelectMutation is not re-entered.
            if (_selectedMutationSlot == slot)
            {
                _selectedMutationSlot = null;
                if (_mutationUsed != null)
                {
                    SetPreviewMutation(_mutationUsed);
                }
                else
                {
                    SetPreviewMutation(null);
                }
                buttonController.SelectedButton = null;
                _parentModule.ClearMutation();
            }
            else
            {
                _selectedMutationSlot = slot;
            }

            // With a pick, only the picked slot stays enabled and becomes the tabbing controller's
            // selected button; without one, all slots are enabled.
            foreach (var mutationSlot in CurrentContainer.Slots)
            {
                if (_selectedMutationSlot == null)
                {
                    mutationSlot.SetEnable(true);
                }
                else if (mutationSlot == slot)
                {
                    buttonController.SelectedButton = mutationSlot.GetComponent<PhoenixGeneralButton>();
                    mutationSlot.SetEnable(true);
                }
                else
                {
                    mutationSlot.SetEnable(false);
                }

                // Locked slots keep the markers set by RefreshContainerSlots.
                if (_context != null && mutationSlot.Mutation.UnlockRequirements != null)
                {
                    _context.SenderItem = mutationSlot.Mutation;
                    if (!mutationSlot.Mutation.UnlockRequirements.IsRequirementMet(_context))
                    {
                        continue;
                    }
                }

                bool canAffordSlotMutation = CanAffordMutation(mutationSlot.Mutation);
                mutationSlot.AvailableMarker.SetActive(canAffordSlotMutation);
                mutationSlot.CostText.GetComponent<UIColorController>().SetWarningActive(!canAffordSlotMutation);
            }

            // The button appears only when the pick is affordable and differs from the applied
            // mutation.
            MutateButton.gameObject.SetActive(canAffordMutation && _selectedMutationSlot != null && _selectedMutationSlot.Mutation != _mutationUsed);
            MutationNameLoc.gameObject.SetActive(_selectedMutationSlot != null);
            MutationDescriptionLoc.gameObject.SetActive(_selectedMutationSlot != null);
            // The parent is told last, after this section's own display is updated, so it can
            // clear the other sections and preview the items.
            if (_selectedMutationSlot != null)
            {
                SetPreviewMutation(_selectedMutationSlot.Mutation);
                _parentModule.OnMutationClicked(slot, this);
            }
        }

        /// <summary>
        /// Forgets the pick without touching the display or the parent; used when the character
        /// changes.
        /// </summary>
        public void UnselectAllMutations()
        {
            _selectedMutationSlot = null;
        }

        /// <summary>
        /// Hides the apply controls, then unpicks through the SelectMutation toggle, which also
        /// restores the parent's baseline.
        /// </summary>
        public void ClearMutationSelection()
        {
            MutateButton.gameObject.SetActive(false);
            MutationNameLoc.gameObject.SetActive(false);
            MutationDescriptionLoc.gameObject.SetActive(false);
            if (_selectedMutationSlot != null)
            {
                SelectMutation(_selectedMutationSlot);
            }
        }

        /// <summary>
        /// The mutation is recorded as applied before the parent commits it. The parent's refresh
        /// then resets this section, re-marks it from the character's armour and pushes the new
        /// mutagen count.
        /// </summary>
        private void ApplyMutation()
        {
            if (!_canAddMutation && _mutationUsed == null)
            {
                return;
            }

            if (!CanAffordMutation(_selectedMutationSlot.Mutation))
            {
                return;
            }

            _mutationUsed = _selectedMutationSlot.Mutation;
            ButtonTabbingController buttonController = CurrentContainer.GetComponent<ButtonTabbingController>();
            buttonController.SelectedButton = null;
            _parentModule.OnMutationApplied(_selectedMutationSlot.Mutation, this);
            _selectedMutationSlot = null;
            RefreshContainerSlots();
            MutateButton.gameObject.SetActive(false);
        }

        #endregion

        #region setters

        /// <summary>
        /// Each setter stores its value and redraws every slot, so the row always matches the
        /// latest applied mutation, mutagen count and context.
        /// </summary>
        public void SetMutationUsed(ItemDef mutation)
        {
            _mutationUsed = mutation;
            RefreshContainerSlots();
        }
        
        public void SetMutagensAvailable(int mutagenAvailable)
        {
            _mutagensAvailable = mutagenAvailable;
            RefreshContainerSlots();
        }

        public void SetContext(ItemContext context)
        {
            _context = context;
            RefreshContainerSlots();
        }
        #endregion

        /// <summary>
        /// Clears the applied mutation; InitCharacterInfo re-marks it afterwards through
        /// SetMutationUsed if the character still has one here.
        /// </summary>
        public void ResetContainer(bool canAddMutations = true)
        {
            _canAddMutation = canAddMutations;
            _mutationUsed = null;
            RefreshContainerSlots();
        }

        /// <summary>
        /// Locked slots lose their markers and cost and show LockedMutationSprite. The other slots
        /// show their icon and are enabled; the applied mutation gets the applied marker and hides
        /// its cost, and each slot's available marker and cost warning come from CanAffordMutation.
        /// The preview ends on the applied mutation, or on the default sprite when there is none.
        /// </summary>
        private void RefreshContainerSlots()
        {
            foreach (UIModuleMutationsSlot mutationSlot in CurrentContainer.Slots)
            {
                if (_context != null && mutationSlot.Mutation.UnlockRequirements != null)
                {
                    _context.SenderItem = mutationSlot.Mutation;
                    if (!mutationSlot.Mutation.UnlockRequirements.IsRequirementMet(_context))
                    {
                        mutationSlot.AppliedMarker.SetActive(false);
                        mutationSlot.AvailableMarker.SetActive(false);
                        mutationSlot.CostText.gameObject.SetActive(false);
                        mutationSlot.CostIcon.gameObject.SetActive(false);
                        mutationSlot.CostLabel.gameObject.SetActive(false);
                        mutationSlot.ArtImage.sprite = LockedMutationSprite;
                        continue;
                    }
                }

                bool selected = mutationSlot.Mutation == _mutationUsed;
                mutationSlot.AppliedMarker.SetActive(selected);
                mutationSlot.ArtImage.sprite = mutationSlot.Mutation.ViewElementDef.RosterIcon;

                bool canAffordMutation = CanAffordMutation(mutationSlot.Mutation);
                mutationSlot.AvailableMarker.SetActive(canAffordMutation);
                mutationSlot.CostText.GetComponent<UIColorController>().SetWarningActive(!canAffordMutation);
                mutationSlot.CostText.gameObject.SetActive(!selected);
                mutationSlot.CostIcon.gameObject.SetActive(!selected);
                mutationSlot.CostLabel.gameObject.SetActive(!selected);
                mutationSlot.SetEnable(true);
            }

            SetPreviewMutation(_mutationUsed);
        }

        /// <summary>
        /// With null, the panel falls back to PreviewSprite and hides every text. Otherwise the
        /// side bar shows only for the applied mutation, and the texts use the secondary color for
        /// a mutation that is merely picked. A MutationViewElementDef supplies its
        /// MutationDescription in place of the generic Description.
        /// </summary>
        private void SetPreviewMutation(ItemDef mutation)
        {
            if (mutation == null)
            {
                PreviewImage.sprite = PreviewSprite;
                MutateButton.gameObject.SetActive(false);
                PreviewSideBar.gameObject.SetActive(false);
                MutationNameLoc.gameObject.SetActive(false);
                MutationDescriptionLoc.gameObject.SetActive(false);
            }
            else
            {
                bool selected = _mutationUsed == mutation;
                PreviewImage.sprite = mutation.ViewElementDef.RosterIcon;
                PreviewSideBar.gameObject.SetActive(selected);
                MutationNameLoc.gameObject.SetActive(true);
                MutationNameLoc.GetComponent<UIColorController>().UseSecondaryColor = !selected;
                MutationNameLoc.GetComponent<UIColorController>().UpdateColor();
                MutationNameLoc.SetTerm(mutation.ViewElementDef.DisplayName2.LocalizationKey);
                MutationDescriptionLoc.gameObject.SetActive(true);
                MutationDescriptionLoc.GetComponent<UIColorController>().UseSecondaryColor = !selected;
                MutationDescriptionLoc.GetComponent<UIColorController>().UpdateColor();
                if (mutation.ViewElementDef is MutationViewElementDef)
                {
                    MutationViewElementDef mutationData = mutation.ViewElementDef as MutationViewElementDef;
                    MutationDescriptionLoc.SetTerm(mutationData.MutationDescription.LocalizationKey);
                }
                else
                {
                    MutationDescriptionLoc.SetTerm(mutation.ViewElementDef.Description.LocalizationKey);
                }
            }
        }

        /// <summary>
        /// Returns false for the applied mutation, for a section that is both full and empty, and
        /// for a negative mutagen count; otherwise it compares the count with ManufactureMutagen.
        /// With 40 mutagens, a 30-cost mutation is affordable and a 50-cost one is not.
        /// </summary>
        private bool CanAffordMutation(ItemDef mutation)
        {
            bool selected = mutation == _mutationUsed;
            if ((_canAddMutation || _mutationUsed != null) && !selected && _mutagensAvailable >= 0)
            {
                return _mutagensAvailable >= mutation.ManufactureMutagen;
            }

            return false;
        }
    }
}
