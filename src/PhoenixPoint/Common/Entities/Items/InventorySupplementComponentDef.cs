using System.Collections.Generic;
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

        /// <summary>
        /// Rolls the items to add, one roll at a time as they are read. Range with ints excludes
        /// Max, so Quantity 1..4 gives 1 to 3 weighted draws, and an item def can be drawn more
        /// than once since each draw is independent. With a negative quantity, such as the default
        /// -1..-1, each pair rolls once against its ChanceToPresent and gives its item when the
        /// roll succeeds.
        /// </summary>
        public IEnumerable<ItemDef> RollItemDefs()
        {
            bool rollEachPair = Quantity.Min < 0;
            for (int i = rollEachPair ? ItemDefs.Length : UnityEngine.Random.Range(Quantity.Min, Quantity.Max); i > 0; i--)
            {
                ItemChancePair itemChancePair = rollEachPair ? ItemDefs[ItemDefs.Length - i] : Base.UnityUtil.WeightedRandomElement<ItemChancePair>(ItemDefs, (ItemChancePair e) => e.ChanceToPresent);
                if (rollEachPair && UnityEngine.Random.Range(0, 100) >= itemChancePair.ChanceToPresent)
                {
                    continue;
                }
                yield return itemChancePair.ItemDef;
            }
        }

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
