/*
 * Implements an inventory slot widget that holds one item, draws its icon, faction outline, ammo
 * fill and stack count, and turns pointer events into prioritized handler lists. SetItem is the
 * path for every item change. It fires the changing handlers, moves the OnItemModified
 * subscription from the old item to the new one, sets the mutation frame and proficiency marker,
 * redraws through UpdateItem, then fires the changed handlers. OnEnable and OnDisable re-hook and
 * unhook that same subscription. A left click on a filled slot is held in _clicktime until Update
 * fires selection after the threshold, unless a second click turns it into a double-click.
 */
using Base.Audio;
using Base.Core;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities.Equipments;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
    public class UIInventorySlot : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        [LinkableUIAsset] public Image ImageNode = null;
        [LinkableUIAsset] public Image FactionOutlineNode = null;

        [LinkableUIAsset] public Image AmmoImageNode = null;
        [LinkableUIAsset] public Image EmptyAmmoImageNode = null;
        [LinkableUIAsset] public Image EmptyAmmoScaleNode = null;
        [LinkableUIAsset] public Image NotProficientNode = null;
        [LinkableUIAsset] public Image Highlight = null;

        [LinkableUIAsset] public Image NumericBackground = null;
        [LinkableUIAsset] public Text NumericField = null;

        [LinkableUIAsset] public Image MutationFrame = null;
        [LinkableUIAsset] public RectTransform CompatibleIndicator = null;

        [LinkableUIAsset] public UIButtonSounds Sounds = null;

        [Tooltip("The side buttons are used as a quick way to reload/produce items")]
        public UIInventorySlotSideButton SideButton = null;

        [Tooltip("The slot requirement of items that can be placed. If empty, all items will be accepted.")]
        public AddonSlotDef SlotFilter = null;
        private AddonSlotDef _filter = null;

        private GameTagDef _mutationTag = null;
        /// <summary>
        /// Fetched from SharedData on first use and then cached.
        /// </summary>
        private GameTagDef MutationTag
        {
            get
            {
                if (_mutationTag == null)
                {
                    _mutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
                }
                return _mutationTag;
            }
        }

        public Animator Animator { get; private set; } = null;

        public AddonSlotDef Filter
        {
            // An explicit override wins, and the inspector-set SlotFilter is used otherwise. Awake
            // copies SlotFilter into the override, so both start out equal.
            get { return _filter ?? SlotFilter; }
            set { _filter = value; }
        }

        private UIButtonSounds _UISounds = null;

        private ICommonItem _item = null;
        private bool _incompatible = false;
        private bool _disabled = false;
        private GameTagsList _characterProficiencies = null;
        private GameTagDef _allClassesDef = null;

        public bool EventHandlersEnabled { get; set; } = true;

        public delegate void InteractHandler(UIInventorySlot slot);

        public delegate void SlotEventHandler(UIInventorySlot slot);

        public delegate void EventDataHandler(UIInventorySlot slot, PointerEventData eventData);

        public delegate void ItemChangedHandler(UIInventorySlot slot, ICommonItem oldItem, ICommonItem newItem);

        public PrioritizedList<InteractHandler> OnPointerEnteredHandlers = new PrioritizedList<InteractHandler>();

        public PrioritizedList<InteractHandler> OnPointerExitedHandlers = new PrioritizedList<InteractHandler>();

        public PrioritizedList<SlotEventHandler> OnSelectedHandlers = new PrioritizedList<SlotEventHandler>();

        public PrioritizedList<SlotEventHandler> OnDoubleclickHandlers = new PrioritizedList<SlotEventHandler>();

        public PrioritizedList<EventDataHandler> OnBeginDragHandlers = new PrioritizedList<EventDataHandler>();

        public PrioritizedList<EventDataHandler> OnEndDragHandlers = new PrioritizedList<EventDataHandler>();

        public PrioritizedList<ItemChangedHandler> OnItemChangingHandlers = new PrioritizedList<ItemChangedHandler>();

        public PrioritizedList<ItemChangedHandler> OnItemChangedHandlers = new PrioritizedList<ItemChangedHandler>();

        private UIInventoryList _parentList = null;
        /// <summary>
        /// The lookup result is cached, but a null result is not, so a slot with no parent list
        /// searches again on each access.
        /// </summary>
        public UIInventoryList ParentList
        {
            get
            {
                if (_parentList == null)
                {
                    _parentList = GetComponentInParent<UIInventoryList>();
                }

                return _parentList;
            }
        }

        public ItemDef SlotProvider { get; set; }

        private bool _isProfficientItem = true;

        /// <summary>
        /// Indicatest if item can be used by character
        /// </summary>
        public bool IsCharacterProfficientWithWeapon
        {
            get
            {
                return _isProfficientItem;
            }
            private set
            {
                _isProfficientItem = value;
                // Setting this also shows or hides the not-proficient marker, so any assignment
                // updates the visuals.
                NotProficientNode.gameObject.SetActive(!_isProfficientItem);
            }
        }

        public const float DOUBLECKLICK_THRESHHOLD = 0.25f;

        private float _clicktime = -1f;

        public bool Empty => _item == null;

        public ICommonItem Item
        {
            get { return _item; }
            set { SetItem(value); }
        }

        public bool Compatible
        {
            get { return !Incompatible; }
            set { Incompatible = !value; }
        }

        public bool Incompatible
        {
            // Reports incompatible whenever event handlers are disabled, even if the stored flag
            // is false. The setter stores only the flag but sends the combined value to the
            // animator.
            get { return _incompatible || !EventHandlersEnabled; }
            set
            {
                _incompatible = value;
                Animator?.SetBool("Incompatible", _incompatible || !EventHandlersEnabled);
            }
        }

        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                _disabled = value;
            }
        }

        public void ShowCompatibilityIndicator(bool visible)
        {
            CompatibleIndicator.gameObject.SetActive(visible);
        }

        public void RefreshProficiencies(GameTagsList actorTags, GameTagDef allClassesDef)
        {
            // The tags are stored even for an empty slot, so a later SetItem can compute
            // proficiency from them.
            _characterProficiencies = actorTags;
            _allClassesDef = allClassesDef;

            if (_item == null)
            {
                return;
            }

            IsCharacterProfficientWithWeapon = 
                CommonCharacterUtils.IsActorProficientWithItem(_characterProficiencies, _item.ItemDef, _allClassesDef);
        }

        void Awake()
        {
            Animator = GetComponent<Animator>();
            // SlotFilter is copied into the Filter override before any other code can set it.
            Filter = SlotFilter;

            this._UISounds = GetComponentInChildren<UIButtonSounds>();
        }

        private void OnEnable()
        {
            EventHandlersEnabled = true;
            // The Empty animator flag is refreshed here because UpdateItem only sets it while the
            // animator is active.
            Animator?.SetBool("Empty", Empty);
            if (Empty)
            {
                HideAllImages();
            }
            else
            {
                // The handler is removed before it is added, so enabling the slot repeatedly never
                // leaves two subscriptions that would redraw twice.
                _item.CommonItemData.OnItemModified -= this.UpdateItem;
                _item.CommonItemData.OnItemModified += this.UpdateItem;
                UpdateItem();
            }
        }

        private void OnDisable()
        {
            if (_item != null)
            {
                // The item's event is unhooked while disabled and hooked again in OnEnable.
                _item.CommonItemData.OnItemModified -= this.UpdateItem;
            }
        }

        private void Update()
        {
            // This fires a pending single click once the threshold has passed. For example, a
            // click at time 10.0 fires selection on the first frame at or after 10.25, and a
            // second click at 10.1 is consumed as a double-click before that.
            if (_clicktime >= 0 && (Time.time - _clicktime) >= DOUBLECKLICK_THRESHHOLD)
            {
                _clicktime = -1;
                OnSelectedHandlers.ForEach(h => h(this));
            }
        }

        public bool CanAcceptItem(ItemDef item)
        {
            // The checks run in order: the slot must be compatible, the item must match the filter
            // and provider, and a slot already holding a mutation-tagged item refuses any
            // replacement.
            if (!Compatible) return false;
            if (!IsCompatibleWithItem(item)) return false;
            if (Item != null && Item.ItemDef.Tags.Contains(MutationTag)) return false;

            return true;
        }

        public bool IsCompatibleWithItem(ItemDef item)
        {
            // There are four cases by which of Filter and SlotProvider are set. With neither set,
            // every item is accepted.
            if (Filter == null && SlotProvider == null)
            {
                return true;
            }

            if (Filter == null && SlotProvider != null)
            {
                return item.IsCompatibleWithSlotFrom(SlotProvider);
            }

            if (Filter != null && SlotProvider == null)
            {
                // With only a filter, the item needs at least one required slot bind whose slot
                // equals the filter.
                return item.RequiredSlotBinds.Any(sb => sb.RequiredSlot == Filter);
            }

            return item.IsCompatibleWithSlotFrom(Filter, SlotProvider);
        }

        private void SetItem(ICommonItem newItem)
        {
            // Assigning the same reference again returns early, so no changing or changed handlers
            // fire.
            if (this._item == newItem)
            {
                return;
            }
            ICommonItem oldItem = _item;
            // Changing handlers run while _item still holds the old item.
            OnItemChangingHandlers.ForEach(h => h(this, _item, newItem));

            if (_item != null) _item.CommonItemData.OnItemModified -= this.UpdateItem;

            // The mutation frame and proficiency marker are reset first. When newItem is null,
            // both stay hidden.
            NotProficientNode.gameObject.SetActive(false);
            MutationFrame.gameObject.SetActive(false);

            if (newItem != null)
            {
                if (newItem.ItemDef.Tags.Contains(MutationTag))
                {
                    MutationFrame.gameObject.SetActive(true);
                }
                newItem.CommonItemData.OnItemModified += this.UpdateItem;

                // Proficiency is computed only for EquipmentDef items once character tags are
                // known. Any other item is marked proficient, which hides the marker.
                if (_characterProficiencies != null && newItem.ItemDef is EquipmentDef)
                {
                    IsCharacterProfficientWithWeapon = CommonCharacterUtils.IsActorProficientWithItem(_characterProficiencies, newItem.ItemDef, _allClassesDef);
                }
                else
                {
                    IsCharacterProfficientWithWeapon = true;
                }
            }

            Highlight.gameObject.SetActive(newItem != null);

            // _item is assigned before UpdateItem so the redraw reads the new item.
            _item = newItem;
            UpdateItem();

            OnItemChangedHandlers.ForEach(h => h(this, oldItem, newItem));
        }

        public void HideAllImages()
        {
            ImageNode.gameObject.SetActive(false);
            FactionOutlineNode.gameObject.SetActive(false);
            AmmoImageNode.gameObject.SetActive(false);
            EmptyAmmoImageNode.gameObject.SetActive(false);
            NumericBackground.gameObject.SetActive(false);
            Highlight.gameObject.SetActive(false);

            ImageNode.sprite = null;
            // clear out the Faction Outline image
            FactionOutlineNode.sprite = null;
        }

        public void UpdateItem()
        {
            // Each redraw starts from every image hidden, and only the parts that apply are turned
            // back on.
            HideAllImages();

            Sounds.enabled = (_item != null);

            if (_item != null)
            {
                ImageNode.gameObject.SetActive(true);
                ImageNode.sprite = _item.ItemDef.ViewElementDef.InventoryIcon;

                FactionOutlineNode.gameObject.SetActive(true);
                FactionOutlineNode.sprite = _item.ItemDef.ViewElementDef.InventoryIcon;

                Highlight.gameObject.SetActive(true);

                // The outline is tinted with the faction colour of the first faction tag, or white
                // when the item has none.
                var tag = _item.ItemDef.Tags.OfType<FactionTagDef>().FirstOrDefault(s => s != null);

                FactionOutlineNode.color = tag == null ? Color.white : GeoFactionDef.GetFactionByTag(tag).GeoFactionViewDef.FactionColor;

                TacticalItemDef weaponDef = _item.ItemDef as TacticalItemDef;

                // For an item with compatible ammunition, both ammo images use the first
                // ammunition's small icon. The empty overlay's height is the missing charge
                // fraction: ChargesMax 10 with CurrentCharges 3 gives scale.y = 1 - 0.3 = 0.7. The
                // clamp keeps it within 0 to 1, and ChargesMax 0 leaves it at 1.
                if (weaponDef != null && weaponDef.CompatibleAmmunition.Any())
                {
                    AmmoImageNode.sprite = weaponDef.CompatibleAmmunition[0].ViewElementDef.SmallIcon;
                    EmptyAmmoImageNode.sprite = weaponDef.CompatibleAmmunition[0].ViewElementDef.SmallIcon;

                    Vector3 scale = EmptyAmmoScaleNode.transform.localScale;
                    scale.y = 1f;

                    if (Item.ItemDef.ChargesMax > 0)
                    {
                        scale.y = 1f - Mathf.Clamp(_item.CommonItemData.CurrentCharges / (float)Item.ItemDef.ChargesMax, 0f, 1f);
                    }

                    EmptyAmmoScaleNode.transform.localScale = scale;

                    AmmoImageNode.gameObject.SetActive(true);
                    EmptyAmmoImageNode.gameObject.SetActive(true);
                }
                else if (weaponDef != null && AmmoWeaponDatabase.AmmoToWeaponDictionary.ContainsKey(weaponDef))
                {
                    // An item found as a key in AmmoToWeaponDictionary shows the icon of the first
                    // item mapped to it. The empty overlay is scaled to zero height, so the icon
                    // appears full.
                    TacticalItemDef weaponItemDef = AmmoWeaponDatabase.AmmoToWeaponDictionary[weaponDef][0];
                    AmmoImageNode.sprite = weaponItemDef.ViewElementDef.SmallIcon;
                    EmptyAmmoImageNode.sprite = AmmoImageNode.sprite;

                    Vector3 scale = EmptyAmmoScaleNode.transform.localScale;
                    scale.y = 0f;
                    EmptyAmmoScaleNode.transform.localScale = scale;

                    AmmoImageNode.gameObject.SetActive(true);
                    EmptyAmmoImageNode.gameObject.SetActive(true);
                }
            }

            // The Empty flag is only pushed while the animator is active and enabled. OnEnable
            // sets it again when the slot is re-enabled.
            if (Animator?.isActiveAndEnabled ?? false)
            {
                Animator?.SetBool("Empty", Empty);
            }

            // The count badge is hidden for empty slots and single items. Any other count is
            // shown, so a stack of 3 shows "3".
            if (_item == null || (_item.CommonItemData.Count == 1))
            {
                NumericBackground.gameObject.SetActive(false);
            }
            else
            {
                NumericBackground.gameObject.SetActive(true);
                NumericField.text = _item.CommonItemData.Count.ToString();
            }
        }

        public void Select()
        {
            Animator?.SetBool("Selected", true);
        }

        public void Deselect()
        {
            Animator?.SetBool("Selected", false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // When event handlers are disabled, clicks are ignored entirely, with no sound and no
            // selection.
            if (!EventHandlersEnabled) return;

            // Disabled slots stay silent, and incompatible ones play the disabled variant of the
            // click sound.
            if (!Disabled) _UISounds.PlaySound(Incompatible ? _UISounds.ClickDisabled : _UISounds.Click);

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // An empty slot fires selection at once, without waiting for a possible
                // double-click, and clears any pending click.
                if (Empty)
                {
                    _clicktime = -1f;
                    OnSelectedHandlers.ForEach(h => h(this));
                    return;
                }
                else if (_clicktime > 0)
                {
                    _clicktime = -1f;
                    OnDoubleclickHandlers.ForEach(h => h(this));
                    return;
                }

                // The first click only records the time, and Update later decides whether it
                // becomes a selection.
                _clicktime = Time.time;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!EventHandlersEnabled) return;

            // Enter and exit use the same sound rule as clicks, then notify their handler lists in
            // priority order.
            if (!Disabled) _UISounds.PlaySound(Incompatible ? _UISounds.EnterDisabled : _UISounds.Enter);

            OnPointerEnteredHandlers.ForEach(h => h(this));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!EventHandlersEnabled) return;

            if (!Disabled) _UISounds.PlaySound(Incompatible ? _UISounds.ExitDisabled : _UISounds.Exit);

            OnPointerExitedHandlers.ForEach(h => h(this));
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!EventHandlersEnabled) return;

            OnBeginDragHandlers.ForEach(h => h(this, eventData));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!EventHandlersEnabled) return;

            // The handlers are iterated from a copy of the list, so handlers that add or remove
            // end-drag handlers do not change the sequence being walked.
            new System.Collections.Generic.List<EventDataHandler>(OnEndDragHandlers.Items).ForEach(h => h(this, eventData));
        }

        public void OnDrag(PointerEventData eventData)
        {
        }
    }
}
