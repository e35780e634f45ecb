/*
 * Tracks the magazines loaded into one item and moves charges in and out of them, bounded by the
 * parent item's ChargesMax. Charges are drawn from the front of LoadedMagazines and refilled front
 * to back. Empty magazines are dropped while consuming, and new ones can be created while
 * reloading.
 */
using System;
using System.Collections.Generic;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	[SerializeType]
	public class AmmoManager
	{
		[SerializeMember]
		public ICommonItem ParentItem;

		[SerializeMember]
		public List<ICommonItem> LoadedMagazines = new List<ICommonItem>();

		public int CurrentCharges => GetCurrentCharges();

		public AmmoManager()
		{
		}

		public AmmoManager(ICommonItem parentItem)
		{
			ParentItem = parentItem;
		}

		public void LoadMagazine(ICommonItem newMagazine)
		{
			LoadedMagazines.Add(newMagazine);
			// Going over capacity drops only the oldest magazine, and only once. Example: max 10,
			// loaded [6]; loading 8 gives 14, so [8] remains.
			if (ParentItem.ItemDef.ChargesMax < CurrentCharges)
			{
				LoadedMagazines.RemoveAt(0);
			}
		}

		public List<ICommonItem> UnloadMagazines()
		{
			List<ICommonItem> result = new List<ICommonItem>(LoadedMagazines);
			LoadedMagazines.Clear();
			return result;
		}

		public bool ConsumeCharges(int chargesDelta)
		{
			if (chargesDelta < 0)
			{
				Debug.LogError("trying to add charges using ConsumeCharges, use ReloadCharges insated!");
				return false;
			}
			// Invalid requests return false without changing any magazine.
			if (CurrentCharges < chargesDelta)
			{
				Debug.LogError("Trying to substract more charges than available!");
				return false;
			}
			// Example: magazines [3,5], consume 4. The first gives 3 and is removed, the second
			// gives 1, leaving [4].
			while (chargesDelta > 0)
			{
				ICommonItem magazine = LoadedMagazines[0];
				int taken = Math.Min(magazine.CommonItemData.TotalCharges, chargesDelta);
				magazine.CommonItemData.ModifyCharges(-taken);
				if (magazine.CommonItemData.TotalCharges == 0)
				{
					if (!magazine.ItemDef.DestroyAtZeroCharges)
					{
						Debug.LogError($"magazine {magazine.ItemDef} should be destroyed at zero charges but the data says otherwise!");
					}
					// The magazine is removed even when its def does not destroy at zero, so index
					// 0 is always the next magazine with charges.
					LoadedMagazines.Remove(magazine);
				}
				chargesDelta -= taken;
			}
			return true;
		}

		public bool ReloadCharges(int chargesDelta, bool canCreateMagazines = false)
		{
			if (chargesDelta < 0)
			{
				Debug.LogError("trying to remove charges using RealodCharges, use ConsumeCharges insated!");
				return false;
			}
			if (CurrentCharges + chargesDelta > ParentItem.ItemDef.ChargesMax)
			{
				Debug.LogError("Trying to substract more charges than available!");
				return false;
			}
			int remaining = chargesDelta;
			foreach (ICommonItem loadedMagazine in LoadedMagazines)
			{
				int missing = loadedMagazine.CommonItemData.ItemDef.ChargesMax - loadedMagazine.CommonItemData.CurrentCharges;
				if (missing > 0)
				{
					int added = Math.Min(missing, remaining);
					remaining -= added;
					loadedMagazine.CommonItemData.ModifyCharges(added);
				}
				if (remaining <= 0)
				{
					return true;
				}
			}
			// Charges that fit into no loaded magazine are dropped here, yet the call still
			// reports success.
			if (!canCreateMagazines)
			{
				return true;
			}
			// Uses the first compatible ammunition. Each new magazine is emptied, then filled up
			// to its own maximum. Example: magazine max 10, loaded [4], reload 20. The loaded
			// magazine takes 6, then new magazines get 10 and 4.
			TacticalItemDef ammunitionDef = ParentItem.ItemDef.CompatibleAmmunition[0];
			while (remaining > 0)
			{
				ICommonItem magazine = ParentItem.Create(ammunitionDef);
				magazine.CommonItemData.ModifyCharges(-magazine.CommonItemData.CurrentCharges);
				int added = Math.Min(magazine.CommonItemData.ItemDef.ChargesMax, remaining);
				remaining -= added;
				magazine.CommonItemData.ModifyCharges(added);
				LoadedMagazines.Add(magazine);
			}
			return true;
		}

		private int GetCurrentCharges()
		{
			int total = 0;
			foreach (ICommonItem loadedMagazine in LoadedMagazines)
			{
				total += loadedMagazine.CommonItemData.TotalCharges;
			}
			return total;
		}
	}
}
