/*
 * Labels an item container on the map, either with its own name or with its items' names one per
 * line. Visibility requires the label toggle, the container being revealed to the viewer, and at
 * least one pickable tactical item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base.UI;
using Base.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
    [RequireComponent(typeof(UIObjectTracker))]
    public class UIItemContainerLabel : UIActorElement, UIObjectTrackerHolder
    {
        [SerializeField] 
        private Text _textComp;
        [SerializeField]
        private bool _useItemNames;
        
        /// <summary>
        /// Set by Init, which casts the actor and throws when the actor is not an ItemContainer.
        /// </summary>
        public ItemContainer ItemContainer { get; protected set; }

        private StringBuilder _stringBuilder = new StringBuilder();

        /// <summary>
        /// -1 means not yet counted. The first SetUITrackerVisible call caches the count, so later
        /// inventory changes are not reflected.
        /// </summary>
        private int _pickableItems = -1;

        private bool _showItemLabelsInput;

        /// <summary>
        /// Setting this re-runs the visibility check with the base visible and hidden flags, so the
        /// toggle takes effect at once.
        /// </summary>
        public bool ShowItemLabelsInput
        {
            get => _showItemLabelsInput;
            set
            {
                _showItemLabelsInput = value;
                UpdateVisible(_visible && !_hidden);
            }
        }
        
        public override void Init(ActorComponent actor)
        {
            base.Init(actor);
            ItemContainer = (ItemContainer) actor;
        }

        public void UpdateText()
        {
            InventoryComponent inventory = ItemContainer.Inventory;
            // Every item except the last is followed by a line break, which leaves no trailing
            // empty line.
            if (_useItemNames && inventory.Items.Count > 0)
            {
                _stringBuilder.Clear();
                for (int i = 0; i < inventory.Items.Count - 1; i++)
                {
                    _stringBuilder.AppendLine(inventory.Items[i].ItemDef.ViewElementDef.DisplayName1.Localize());
                }

                ItemDef itemDef = inventory.Items[inventory.Items.Count - 1].ItemDef;
                if (itemDef.ViewElementDef == null)
                {
                    Debug.LogError("Could not set item container label for " + itemDef.name + ". No ViewElementDef present.", itemDef);
                }

                _stringBuilder.Append(itemDef.ViewElementDef.DisplayName1.Localize());
                _textComp.text = _stringBuilder.ToString();
            }
            else
            {
                // Used when item names are off or the inventory is empty.
                _textComp.text = ItemContainer.ViewElementDef.DisplayName1.Localize();
            }
        }

        /// <summary>
        /// The label toggle is combined with every visibility request coming from the base class.
        /// </summary>
        protected override void UpdateVisible(bool visible)
        {
            visible = visible && ShowItemLabelsInput;
            base.UpdateVisible(visible);
        }

        private List<TacticalItem> GetTacticalItems()
        {
            List<TacticalItem> tacticalItems = new List<TacticalItem>();
            foreach (Item item in ItemContainer.Inventory.Items)
            {
                if (item is TacticalItem tacticalItem)
                {
                    tacticalItems.Add(tacticalItem);
                }
            }

            return tacticalItems;
        }

        /// <summary>
        /// The tracker's request is combined with revelation to the viewer and the cached count of
        /// pickable items.
        /// </summary>
        public override void SetUITrackerVisible(bool visible)
        {
            if (_pickableItems < 0)
            {
                _pickableItems = GetTacticalItems().Where(item => item.IsPickable).Count();
            }
            
            visible = visible && ItemContainer.IsRevealedToViewer && _pickableItems > 0;
            SetVisible(visible);
        }
    }
}
