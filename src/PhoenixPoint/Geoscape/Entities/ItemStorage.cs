/*
 * Stores items grouped by definition, keeping one GeoItem per ItemDef whose common data holds the
 * stack count. AddItem merges an item into an existing stack or stores a clone, then raises
 * StorageChanged and ItemAdded. Removals subtract from a stack and drop it once its count reaches
 * zero. Faction storage unloads magazines from incoming items so the ammo lands in separate
 * stacks. The bulk helpers, the difference, capacity accounting and trimming all go through
 * AddItem and RemoveItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;

namespace PhoenixPoint.Geoscape.Entities
{
	[SerializeType]
	public class ItemStorage
	{
		public event Action<GeoItem> ItemAdded;

		public IReadOnlyDictionary<ItemDef, GeoItem> Items
		{
			get
			{
				return this._storageItems;
			}
		}

		public ItemStorage()
		{
		}

		public ItemStorage(bool isFactionStorage)
		{
			this._isFactionStorage = isFactionStorage;
		}

		/// <summary>
		/// Copies by re-adding each stack of other, so new stacks are clones and are not shared
		/// with other.
		/// </summary>
		public ItemStorage(ItemStorage other)
		{
			this._isFactionStorage = other._isFactionStorage;
			using (IEnumerator<GeoItem> enumerator = other.Items.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GeoItem item = enumerator.Current;
					this.AddItem(item);
				}
			}
		}

		public bool IsEmpty
		{
			get
			{
				return Global.IsEmpty<KeyValuePair<ItemDef, GeoItem>>(this._storageItems);
			}
		}

		public void AddItem(GeoItem item)
		{
			// For faction storage, each magazine unloaded from the item is stored through a
			// recursive AddItem before the item itself is added.
			if (this._isFactionStorage && item.CommonItemData.Ammo != null)
			{
				using (IEnumerator<ICommonItem> enumerator = item.CommonItemData.Ammo.UnloadMagazines().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						GeoItem unloadedAmmo;
						if ((unloadedAmmo = (enumerator.Current as GeoItem)) != null)
						{
							this.AddItem(unloadedAmmo);
						}
					}
				}
			}
			// An existing stack absorbs the item. Otherwise a clone is stored, so later changes to
			// the caller's item do not reach the storage.
			if (this.Items.ContainsKey(item.ItemDef))
			{
				this.Items[item.ItemDef].CommonItemData.AddItem(item);
			}
			else
			{
				this._storageItems[item.ItemDef] = (item.Clone() as GeoItem);
			}
			// StorageChanged is raised on every add. ItemAdded is raised after it and receives the
			// caller's item, not the stored clone.
			Action storageChanged = this.StorageChanged;
			if (storageChanged != null)
			{
				storageChanged();
			}
			Action<GeoItem> itemAdded = this.ItemAdded;
			if (itemAdded == null)
			{
				return;
			}
			itemAdded(item);
		}

		public void RemoveItem(GeoItem item)
		{
			// Removing a definition that is not present only logs an error and leaves the storage
			// unchanged.
			if (!this.Items.ContainsKey(item.ItemDef))
			{
				UnityEngine.Debug.LogError(string.Format("Trying to remove item {0} from storage that isn't there!", item));
				return;
			}
			this.Items[item.ItemDef].CommonItemData.Subtract(item);
			// StorageChanged is raised only when the whole stack is gone, not when its count
			// merely drops.
			if (this.Items[item.ItemDef].CommonItemData.Count <= 0)
			{
				this._storageItems.Remove(item.ItemDef);
				Action storageChanged = this.StorageChanged;
				if (storageChanged == null)
				{
					return;
				}
				storageChanged();
			}
		}

		public GeoItem PopItem(ItemDef itemDef)
		{
			if (!this.Items.ContainsKey(itemDef))
			{
				return null;
			}
			GeoItem geoItem = this.Items[itemDef];
			// A stack of 3 has a new single item split off, leaving 2. A stack of 1 is removed,
			// and the stored GeoItem itself is returned.
			if (geoItem.CommonItemData.Count > 1)
			{
				GeoItem singleItem = new GeoItem(itemDef, 1, -1, null);
				geoItem.CommonItemData.Subtract(singleItem);
				return singleItem;
			}
			this._storageItems.Remove(geoItem.ItemDef);
			Action storageChanged = this.StorageChanged;
			if (storageChanged != null)
			{
				storageChanged();
			}
			return geoItem;
		}

		public void AddItems(ItemStorage otherStorage)
		{
			using (IEnumerator<GeoItem> enumerator = otherStorage.Items.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GeoItem item = enumerator.Current;
					this.AddItem(item);
				}
			}
		}

		public void AddItems(IEnumerable<GeoItem> items)
		{
			using (IEnumerator<GeoItem> enumerator = items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GeoItem item = enumerator.Current;
					this.AddItem(item);
				}
			}
		}

		/// <summary>
		/// Each stack of other is subtracted through RemoveItem; definitions missing here are
		/// logged and skipped.
		/// </summary>
		public void RemoveItems(ItemStorage otherStorage)
		{
			using (IEnumerator<GeoItem> enumerator = otherStorage.Items.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GeoItem item = enumerator.Current;
					this.RemoveItem(item);
				}
			}
		}

		public void Clear()
		{
			// No StorageChanged is raised when clearing.
			this._storageItems.Clear();
		}

		public ItemStorage Except(ItemStorage otherStorage)
		{
			// The result is non-faction storage, so AddItem does not unload magazines from the
			// copied stacks.
			ItemStorage itemStorage = new ItemStorage(false);
			using (IEnumerator<KeyValuePair<ItemDef, GeoItem>> enumerator = this.Items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<ItemDef, GeoItem> kvp = enumerator.Current;
					// A stack is kept when other lacks the definition or holds less of it; the
					// kept copy has other's amount subtracted, e.g. 5 here and 2 there gives 3.
					if (!otherStorage.Items.ContainsKey(kvp.Value.ItemDef) || !(otherStorage.Items[kvp.Value.ItemDef] >= kvp.Value))
					{
						GeoItem geoItem = this.Items[kvp.Value.ItemDef].Clone() as GeoItem;
						if (otherStorage.Items.ContainsKey(kvp.Value.ItemDef))
						{
							geoItem.CommonItemData.Subtract(otherStorage.Items[kvp.Value.ItemDef]);
						}
						itemStorage.AddItem(geoItem);
					}
				}
			}
			return itemStorage;
		}

		public int GetStorageUsed()
		{
			int totalUsed = 0;
			using (IEnumerator<GeoItem> enumerator = this.Items.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int storageUsed = enumerator.Current.CommonItemData.StorageUsed;
					totalUsed += storageUsed;
				}
			}
			return totalUsed;
		}

		public List<GeoItem> ToList()
		{
			List<GeoItem> copies = new List<GeoItem>();
			foreach (GeoItem geoItem in this.Items.Values)
			{
				// The list holds clones, so editing it leaves the storage untouched.
				copies.Add(geoItem.Clone() as GeoItem);
			}
			return copies;
		}

		public IEnumerable<GeoItem> TrimStorageToCapacity(int capacity)
		{
			int usedStorage = this.GetStorageUsed();
			// The parameterless constructor keeps the field default of true, so this holding
			// storage behaves as faction storage.
			ItemStorage itemStorage = new ItemStorage();
			// Single items are taken from random stacks until the total fits, each lowering it by
			// its definition's StorageUsed. With a capacity of 10, 13 used and 2-unit items, two
			// items go: 13 to 11 to 9.
			while (usedStorage > capacity)
			{
				KeyValuePair<ItemDef, GeoItem> randomElement = UnityUtil.GetRandomElement<KeyValuePair<ItemDef, GeoItem>>(this._storageItems, null);
				GeoItem geoItem = (GeoItem)randomElement.Value.GetSingleItem();
				itemStorage.AddItem(geoItem);
				this.RemoveItem(geoItem);
				usedStorage -= randomElement.Key.StorageUsed;
			}
			// Returns the overflow stacks, which no longer belong to this storage.
			return itemStorage.Items.Values;
		}

		/// <summary>
		/// A plain delegate field, so any holder can replace it or invoke it, unlike the ItemAdded
		/// event.
		/// </summary>
		public Action StorageChanged;

		[SerializeMember]
		private readonly Dictionary<ItemDef, GeoItem> _storageItems = new Dictionary<ItemDef, GeoItem>();

		[SerializeMember]
		private bool _isFactionStorage = true;
	}
}
