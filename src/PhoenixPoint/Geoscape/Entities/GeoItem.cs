/*
 * Pairs an item definition with per-instance count, charges and ammo data for use on the Geoscape,
 * converting from ItemUnit and ItemData records and back to ItemData. Comparison operators
 * delegate to CommonItemData.MoreThan, while equality checks def, count and current charges.
 * ReloadForFree and LoadAmmo fill the ammo manager with newly built magazine items, and
 * deserialization rebuilds the item through CustomCreateItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Geoscape.Entities
{
    [SerializeType]
    public class GeoItem : ICommonItem
    {
        private readonly ItemDef _def;
        [SerializeMember]
        private CommonItemData _commonItemData = new CommonItemData();

        [SerializeMember(SerializeMode = SerializeMode.WriteOnly)]
        public ItemDef ItemDef => _def;

        [SerializeMember(SerializeMode = SerializeMode.WriteOnly)]
        public CommonItemData CommonItemData => _commonItemData;

        /// <summary>
        /// Charges start at the def's maximum, so an item built from an ItemUnit begins full, and
        /// no ammo manager is passed.
        /// </summary>
        public GeoItem(ItemUnit itemUnit)
            : this(itemUnit.ItemDef, itemUnit.Quantity, itemUnit.ItemDef.ChargesMax, null)
        {
            
        }

        public GeoItem(ItemDef def, int count = 1, int charges = -1, AmmoManager ammo = null)
        {
            _def = def;
            _commonItemData = new CommonItemData(this, count, charges, ammo);
        }

        public GeoItem(ItemData data)
        {
            _def = data.ItemDef;
            _commonItemData = new CommonItemData(this, data);
        }

        public GeoItem(ItemDef def, CommonItemData commonData)
        {
            _def = def;
            _commonItemData = commonData;
        }

        // Internal cloning constructor
        private GeoItem( ICommonItem other )
        {
            _def = other.ItemDef;
            _commonItemData = other.CommonItemData.Clone( this );
        }

        /// <summary>
        /// Builds a fresh item of the given def with a count of 1 and charges of -1; this item's
        /// own state plays no part.
        /// </summary>
        public ICommonItem Create(ItemDef def)
        {
            return new GeoItem(def);
        }

        /// <summary>
        /// Each ItemData becomes a one-count item with that entry's charges and is loaded as a
        /// magazine in list order; a null list does nothing, and a non-null one needs
        /// CommonItemData.Ammo to be set.
        /// </summary>
        public void LoadAmmo(List<ItemData> ammo)
        {
            if (ammo == null)
            {
                return;
            }
            foreach (var itemData in ammo)
            {
                CommonItemData.Ammo.LoadMagazine(new GeoItem(itemData.ItemDef, 1, itemData.Charges));
            }
        }

        /// <summary>
        /// Reload weapon. Used to empty weapons provided by factions.
        /// </summary>
        public void ReloadForFree()
        {
            if (_def.ChargesMax <= 0)
            {
                return;
            }
            TacticalItemDef tacticalItemDef = _def as TacticalItemDef;
            // Without an ammo manager, or without a tactical def that lists compatible ammunition,
            // charges are simply set to the maximum.
            if (CommonItemData.Ammo == null || tacticalItemDef == null || !tacticalItemDef.CompatibleAmmunition.Any())
            {
                CommonItemData.SetChargesToMax();
            }
            else
            {
                TacticalItemDef compatibleAmmunition = tacticalItemDef.CompatibleAmmunition[0];
                // Only whole magazines of the first compatible ammunition are added: with
                // ChargesMax 30, 8 current charges and 10-charge magazines, (30 - 8) / 10 = 2
                // magazines are loaded and 2 charges stay unfilled.
                int magazineCount = (ItemDef.ChargesMax - CommonItemData.Ammo.CurrentCharges) / compatibleAmmunition.ChargesMax;
                for (int i = 0; i < magazineCount; i++)
                {
                    CommonItemData.Ammo.LoadMagazine(new GeoItem(compatibleAmmunition));
                }
            }
        }

        #region ICommonItemContainer override

        public static bool operator >(GeoItem lhs, GeoItem rhs)
        {
            // An item is greater when its data reports MoreThan the other item; < swaps the
            // operands rather than negating, so two items can be neither greater nor smaller.
            return lhs.CommonItemData.MoreThan(rhs);
        }

        public static bool operator <(GeoItem lhs, GeoItem rhs)
        {
            return rhs.CommonItemData.MoreThan(lhs);
        }

        public static bool operator >=( GeoItem lhs, GeoItem rhs )
        {
            // lhs.Equals(rhs) resolves to the GeoItem overload below, so equal def, count and
            // current charges also satisfy >=.
            return lhs.CommonItemData.MoreThan( rhs ) || lhs.Equals( rhs );
        }

        public static bool operator <=( GeoItem lhs, GeoItem rhs )
        {
            return rhs.CommonItemData.MoreThan( lhs ) || lhs.Equals( rhs );
        }

        public bool Equals( GeoItem other )
        {
            if ((ItemDef != other.ItemDef || CommonItemData.Count != other.CommonItemData.Count || CommonItemData.CurrentCharges != other.CommonItemData.CurrentCharges))
            {
                return false;
            }
            return true;
        }

        public ItemData ToItemData()
        {
            ItemData itemData = new ItemData
            {
                ItemDef = ItemDef,
                Health = ItemDef.HitPoints,
                Armor = ItemDef.Armor
            };
            CommonItemData.SaveItemData(itemData);
            return itemData;
        }

        public override string ToString()
        {
            return ItemDef.ToString();
        }

        public ICommonItem GetSingleItem()
        {
            // A stack yields a new single item of the same def with charges -1 and is left
            // unchanged; an item that is already single returns itself.
            if (CommonItemData.IsSingle())
            {
                return this;
            }
            return new GeoItem(ItemDef, 1, -1);
        }

        public ICommonItem Clone() => new GeoItem(this);

        #endregion

        [SerializeCustomCreate]
        private static GeoItem CustomCreateItem(SerializedObjectData serObj,
                                                ItemDef ItemDef,
                                                CommonItemData CommonItemData)
        {
            return new GeoItem(ItemDef, CommonItemData);
        }
    }
}
