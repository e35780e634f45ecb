/*
 * Pairs an ItemDef with a quantity as an embedded serialized value. Ordering, equality and hashing
 * all look only at Quantity, so units of different defs with the same quantity compare as equal.
 */
using System;
using Base.Serialization.General;

namespace PhoenixPoint.Common.Entities.Items
{
        [Serializable]
        [SerializeType(Embedded = true)]
        public struct ItemUnit : IComparable<ItemUnit>
        {
        public ItemUnit(ItemDef def, int quantity)
        {
            this.ItemDef = def;
            this.Quantity = quantity;
        }

        public int CompareTo(ItemUnit other)
        {
            return this.Quantity.CompareTo(other.Quantity);
        }

        public override bool Equals(object otherObj)
        {
            // The argument is cast straight to ItemUnit. Only Quantity is compared, and ItemDef is
            // not considered.
            ItemUnit itemUnit = (ItemUnit)otherObj;
            return this.Quantity == itemUnit.Quantity;
        }

        public override int GetHashCode()
        {
            return this.Quantity.GetHashCode();
        }

        [SerializeMember]
        public ItemDef ItemDef;
        [SerializeMember]
        public int Quantity;
    }
}
