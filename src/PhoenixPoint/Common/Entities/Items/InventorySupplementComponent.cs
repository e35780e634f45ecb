using Base.Defs;
using Base.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Items
{
    /// <summary>
    /// Adds a random number of weighted random items to the InventoryComponent on the same object
    /// when the actor enters play.
    /// </summary>
    public class InventorySupplementComponent : DefineableBehavior, IActorLifecycleListener
    {
        public InventorySupplementComponentDef InventorySupplementComponentDef { get { return (InventorySupplementComponentDef)this.BaseDef; } }

        /// <summary>
        /// Invoked right after the actor is initialized.
        /// </summary>
        public virtual void OnActorInitialized(ActorComponent actor)
        {
        }

        /// <summary>
        /// Invoked right after the actor entered play.
        /// </summary>
        public virtual void OnActorEnteredPlay(ActorComponent actor)
        {
            this.AddItems();
        }

        /// <summary>
        /// Invoked right after the actor exited play.
        /// </summary>
        public virtual void OnActorExitedPlay(ActorComponent actor)
        {
        }

        /// <summary>
        /// Add items to the inventory.
        /// </summary>
        private void AddItems()
        {
            InventoryComponent inventory = base.GetComponent<InventoryComponent>();
            InventorySupplementComponentDef def = this.InventorySupplementComponentDef;
            // The def rolls the items (RollItemDefs), so the crates that the geoscape fills get
            // them by the same rules.
            foreach (ItemDef itemDef in def.RollItemDefs())
            {
                TacticalItem tacticalItem = inventory.AddItem(itemDef, null) as TacticalItem;
                if (tacticalItem != null)
                {
                    // Weapons and similar items start fully loaded without using ammo from the
                    // inventory.
                    tacticalItem.ReloadForFree();
                }
            }
        }
    }
}
