/*
 * Crate instance data that, when building its component set, fills the inventory supplement
 * component with the crate's candidate items and quantity range.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.ActorsInstance
{
    [Serializable]
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacEquipmentCrateData : TacActorData
    {
        /// <summary>
        /// Item and chance pairs, handed to the component as its whole ItemDefs array.
        /// </summary>
        public InventorySupplementComponentDef.ItemChancePair[] Items;
        /// <summary>
        /// Defaults to (-1, -1) and is assigned to the supplement component as is.
        /// </summary>
        public RangeDataInt Quantity = new RangeDataInt(-1, -1);

        public override ComponentSetDef GenerateInstanceComponentSetDef()
        {
            var def = base.GenerateInstanceComponentSetDef();
            // With no items set, the inherited component set is returned unchanged and Quantity is
            // not used.
            if (Items != null)
            {

                AddOrReplaceComponent(ref def.Components, typeof(InventorySupplementComponentDef), null,
                    delegate (ObjectDef bs)
                    {
                        var inventorySupplementComponentDef = (InventorySupplementComponentDef)bs;
                        inventorySupplementComponentDef.ItemDefs = Items;
                        inventorySupplementComponentDef.Quantity = Quantity;
                    });
            }

            return def;
        }
    }
}
