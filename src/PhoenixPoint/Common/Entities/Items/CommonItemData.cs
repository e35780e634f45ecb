using System;
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Items
{
	/// <summary>
	/// The state shared by geoscape and tactical items: how many items the stack holds and their
	/// charges. A stack keeps its lower items full and only the top one partly used. An item that
	/// takes ammunition keeps its charges in its loaded magazines instead.
	/// </summary>
	[SerializeType]
	public class CommonItemData
	{
		[SerializeMember]
		private ItemDef _itemDef;

		[SerializeMember]
		private int _count;

		[SerializeMember]
		private int _charges;

		[SerializeMember]
		public AmmoManager Ammo;

		/// <summary>
		/// Raised whenever the count or the charges change.
		/// </summary>
		public event Action OnItemModified;

		public ItemDef ItemDef => _itemDef;

		public int Count => _count;

		/// <summary>
		/// Charges of the top item, or of the loaded magazines.
		/// </summary>
		public int CurrentCharges => Ammo != null ? Ammo.CurrentCharges : _charges;

		/// <summary>
		/// Charges of the whole stack, or of the loaded magazines.
		/// </summary>
		public int TotalCharges => Ammo != null ? Ammo.CurrentCharges : (_count > 0 ? (_count - 1) * ChargesMax + _charges : 0);

		public int Weight => _itemDef.CombinedWeight() * _count;

		public int StorageUsed => _itemDef.StorageUsed * _count;

		private int ChargesMax => Math.Max(_itemDef.ChargesMax, 0);

		public CommonItemData()
		{
		}

		/// <summary>
		/// Negative charges mean full. An item that takes ammunition and gets no ammo manager
		/// gets its own, empty: its charges are only those of magazines that exist, loaded later
		/// (for free into the weapons a faction provides, or from storage or the backpack).
		/// </summary>
		public CommonItemData(ICommonItem owner, int count, int charges, AmmoManager ammo)
		{
			_itemDef = owner.ItemDef;
			_count = count;
			_charges = charges < 0 ? ChargesMax : Math.Min(charges, ChargesMax);
			Ammo = ammo == null && UsesAmmunition(_itemDef) ? new AmmoManager(owner) : ammo;
		}

		public CommonItemData(ICommonItem owner, ItemData data)
			: this(owner, 1, 0, null)
		{
			LoadFromData(data);
		}

		private static bool UsesAmmunition(ItemDef itemDef)
		{
			return itemDef.CompatibleAmmunition != null && itemDef.CompatibleAmmunition.Length > 0;
		}

		public CommonItemData Clone(ICommonItem newOwner)
		{
			var clone = new CommonItemData
			{
				_itemDef = _itemDef,
				_count = _count,
				_charges = _charges,
			};
			if (Ammo != null)
			{
				clone.Ammo = new AmmoManager(newOwner)
				{
					LoadedMagazines = Ammo.LoadedMagazines.Select(m => m.Clone()).ToList()
				};
			}

			return clone;
		}

		public bool IsEmpty() => _count <= 0;

		public bool IsSingle() => _count == 1;

		/// <summary>
		/// More items, or as many with more charges.
		/// </summary>
		public bool MoreThan(ICommonItem other)
		{
			var otherData = other.CommonItemData;
			return _count > otherData._count || (_count == otherData._count && TotalCharges > otherData.TotalCharges);
		}

		public string GetDisplayName() => _itemDef.GetDisplayName().Localize();

		public int TotalAvailableCharges() => TotalCharges;

		/// <summary>
		/// Adds charges (positive) or spends them (negative). Magazines are drained or topped up,
		/// new ones made only when allowed. In a stack, items that are destroyed at zero charges
		/// leave it as they run empty.
		/// </summary>
		public void ModifyCharges(int delta, bool canCreateMagazines = true)
		{
			if (Ammo != null)
			{
				if (delta < 0)
				{
					Ammo.ConsumeCharges(-delta);
				}
				else if (delta > 0)
				{
					Ammo.ReloadCharges(delta, canCreateMagazines);
				}
			}
			else if (_itemDef.DestroyAtZeroCharges && _count > 1)
			{
				SetStack(_count, TotalCharges + delta);
			}
			else
			{
				_charges = Mathf.Clamp(_charges + delta, 0, ChargesMax);
			}

			ManuallyInvokeChanged();
		}

		public void SetChargesToMax()
		{
			if (Ammo != null)
			{
				int missing = ChargesMax - Ammo.CurrentCharges;
				if (missing > 0)
				{
					Ammo.ReloadCharges(missing, true);
				}
			}
			else
			{
				_charges = ChargesMax;
			}

			ManuallyInvokeChanged();
		}

		/// <summary>
		/// Puts the other items onto this stack.
		/// </summary>
		public void AddItem(ICommonItem item)
		{
			var other = item.CommonItemData;
			SetStack(_count + other._count, TotalCharges + other.TotalCharges);
			ManuallyInvokeChanged();
		}

		/// <summary>
		/// Takes the other items off this stack.
		/// </summary>
		public void Subtract(ICommonItem item)
		{
			var other = item.CommonItemData;
			int count = other._count;
			int charges = other.TotalCharges;
			SetStack(_count - count, TotalCharges - charges);
			ManuallyInvokeChanged();
		}

		/// <summary>
		/// Lays the total charges over the stack, lower items full. Items destroyed at zero
		/// charges only count while they hold some.
		/// </summary>
		private void SetStack(int count, int totalCharges)
		{
			count = Math.Max(count, 0);
			int max = ChargesMax;
			if (max == 0)
			{
				_count = count;
				_charges = 0;
				return;
			}

			totalCharges = Mathf.Clamp(totalCharges, 0, count * max);
			if (_itemDef.DestroyAtZeroCharges)
			{
				count = (totalCharges + max - 1) / max;
			}

			_count = count;
			_charges = count > 0 ? Math.Max(totalCharges - (count - 1) * max, 0) : 0;
		}

		public void SaveItemData(ItemData data)
		{
			data.Charges = CurrentCharges;
			data.Ammo = Ammo?.LoadedMagazines.Select(m => m.ToItemData()).ToList();
		}

		/// <summary>
		/// Takes the charges, and the magazines of an item that takes ammunition, from saved data.
		/// </summary>
		public void LoadFromData(ItemData data)
		{
			if (Ammo != null)
			{
				Ammo.UnloadMagazines();
				foreach (var magazineData in data.Ammo ?? new List<ItemData>())
				{
					var magazine = Ammo.ParentItem.Create(magazineData.ItemDef);
					magazine.CommonItemData.LoadFromData(magazineData);
					Ammo.LoadedMagazines.Add(magazine);
				}
			}
			else
			{
				_charges = Mathf.Clamp(data.Charges, 0, ChargesMax);
			}

			ManuallyInvokeChanged();
		}

		public void ManuallyInvokeChanged()
		{
			OnItemModified?.Invoke();
		}
	}
}
