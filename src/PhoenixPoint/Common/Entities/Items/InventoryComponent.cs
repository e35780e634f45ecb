using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Items
{
    /// <summary>
    /// Holds an actor's items in order and raises add and remove events; starting items come from
    /// the def when the actor enters play.
    /// </summary>
    public class InventoryComponent : DefineableBehavior, IActorLifecycleListener
    {
        public InventoryComponentDef InventoryComponentDef { get { return (InventoryComponentDef)base.BaseDef; } }

        public DefRepository Repo { get; private set; }

        public delegate void ItemAddedToInventoryHandler(Item item);

        public event ItemAddedToInventoryHandler OnItemAddedToInventoryEvent;

        public delegate void ItemRemovedFromInventoryHandler(Item item);

        public event ItemRemovedFromInventoryHandler OnItemRemovedFromInventoryEvent;

        public readonly List<Item> Items = new List<Item>();

        /// <summary>
        /// Actor container of this component.
        /// </summary>
        public ActorComponent Actor { get; private set; }

        /// <summary>
        /// When false, the def's items are not added on entering play, leaving the inventory to be
        /// filled by other code.
        /// </summary>
        public bool AddItemsOnEnterPlay = true;

        /// <summary>
        /// Initialize the inventory component.
        /// </summary>
        public override void Init(BaseDef def, DefRepository repo)
        {
            base.Init(def, repo);

            Repo = repo;
        }

        /// <summary>
        /// Invoked right after the actor is initialized.
        /// </summary>
        public virtual void OnActorInitialized(ActorComponent actor)
        {
            Actor = actor;
        }

        /// <summary>
        /// Invoked right after the actor entered play.
        /// </summary>
        public virtual void OnActorEnteredPlay(ActorComponent actor)
        {
            if (AddItemsOnEnterPlay) { InitItems(InventoryComponentDef.ItemDefs); }
        }

        /// <summary>
        /// Invoked right after the actor exited play.
        /// </summary>
        public virtual void OnActorExitedPlay(ActorComponent actor) { }

        /// <summary>
        /// Add item defs to this component.
        /// </summary>
        protected void InitItems(IEnumerable<ItemDef> itemDefs)
        {
            foreach (ItemDef itemDef in itemDefs)
            {
                AddItem(itemDef);
            }
        }
        /// <summary>
        /// The item is told of its inventory before listeners are notified, so handlers see it
        /// already attached. A null source defaults to this inventory.
        /// </summary>
        public virtual void AddItem(Item item, object source = null)
        {
            Items.Add(item);
            item.OnAddedToInventory(this, source ?? this);
            OnItemAddedToInventory(item);
        }

        /// <summary>
        /// The item is notified and the event raised even if it was not in the list.
        /// </summary>
        public virtual void RemoveItem(Item item)
        {
            Items.Remove(item);
            item.OnRemovedFromInventory(this);
            OnItemRemovedFromInventory(item);
        }

        /// <summary>
        /// Add an item to this component.
        /// </summary>
        public Item AddItem(ItemDef itemDef, object source = null)
        {
            // A null def is only logged; Instantiate still runs with it.
            if (itemDef == null)
            {
                Debug.LogError($"Missing item in {this.Actor} for his {(this.InventoryComponentDef as BaseDef).name}", this);
            }
            Item item = Repo.Instantiate<Item>(itemDef);
            this.AddItem(item, source);
            return item;
        }

        /// <summary>
        /// Remove an item from this component.
        /// </summary>
        public Item RemoveItem(ItemDef itemDef)
        {
            // If no item matches, GetItem returns null and that null is returned without removing anything.
            Item item = this.GetItem(itemDef);
            if (item != null)
            {
                this.RemoveItem(item);
            }
            return item;
        }

        /// <summary>
        /// Lookup an item by its def in this component.
        /// </summary>
        public Item GetItem(ItemDef itemDef)
        {
            return Items.FirstOrDefault((Item it) => it.ItemDef == itemDef);
        }

        /// <summary>
        /// Swap two items in the inventory.
        /// </summary>
        public void SwapItems(Item item1, Item item2)
        {
            // Both items must be in the list; IndexOf returns -1 otherwise and the indexer throws.
            int firstIndex = Items.IndexOf(item1);
            int secondIndex = Items.IndexOf(item2);
            Items[firstIndex] = item2;
            Items[secondIndex] = item1;
        }

        protected void OnItemAddedToInventory(Item item)
        {
            // Copied to a local so a handler unsubscribing between the check and the call cannot
            // cause a null invoke.
            ItemAddedToInventoryHandler itemAddedToInventoryEvent = OnItemAddedToInventoryEvent;
            if (itemAddedToInventoryEvent != null)
            {
                itemAddedToInventoryEvent(item);
            }
        }

        protected void OnItemRemovedFromInventory(Item item)
        {
            ItemRemovedFromInventoryHandler itemRemovedFromInventoryEvent = OnItemRemovedFromInventoryEvent;
            if (itemRemovedFromInventoryEvent != null)
            {
                itemRemovedFromInventoryEvent(item);
            }
        }
    }
}
