using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Items
{
    [CreateAssetMenu(fileName = "InventorySupplementComponentDef", menuName = "Defs/Entities/InventorySupplementComponent")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class InventorySupplementComponentDef : ObjectDef
    {
        public InventorySupplementComponentDef.ItemChancePair[] ItemDefs;

        /// <summary>
        /// Each roll picks from these pairs weighted by ChanceToPresent; a negative quantity rolls
        /// each pair once instead.
        /// </summary>
        [Tooltip("-1 to means any number of items that manage to roll")]
        public RangeDataInt Quantity = new RangeDataInt(-1, -1);

        [System.Serializable]
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
        public class ItemChancePair
        {
            public ItemDef ItemDef;

            /// <summary>
            /// Used as a relative weight against the other pairs, or, with a negative Quantity, as
            /// this pair's own percentage.
            /// </summary>
            [Range(0f, 100f)]
            public int ChanceToPresent = 100;
        }
    }
}
