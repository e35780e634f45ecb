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
            // Range with ints excludes Max, so Quantity 1..4 gives 1 to 3 items. With a negative
            // quantity, such as the default -1..-1, each pair rolls once against its
            // ChanceToPresent and adds its item when the roll succeeds.
            bool rollEachPair = def.Quantity.Min < 0;
            for (int i = rollEachPair ? def.ItemDefs.Length : UnityEngine.Random.Range(def.Quantity.Min, def.Quantity.Max); i > 0; i--)
            {
                // In weighted draws an item def can be picked more than once since each draw is
                // independent.
                InventorySupplementComponentDef.ItemChancePair itemChancePair = rollEachPair ? def.ItemDefs[def.ItemDefs.Length - i] : Base.UnityUtil.WeightedRandomElement<InventorySupplementComponentDef.ItemChancePair>(def.ItemDefs, (InventorySupplementComponentDef.ItemChancePair e) => e.ChanceToPresent);
                if (rollEachPair && UnityEngine.Random.Range(0, 100) >= itemChancePair.ChanceToPresent)
                {
                    continue;
                }
                TacticalItem tacticalItem = inventory.AddItem(itemChancePair.ItemDef, null) as TacticalItem;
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
