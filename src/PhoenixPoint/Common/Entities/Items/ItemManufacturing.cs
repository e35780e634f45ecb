/*
 * Runs one faction's manufacturing: the list of items it may build, and a queue of orders that
 * production points fill from the front. ManufactureItem charges the price (except in factory
 * mode), then either completes the order immediately or appends it to the queue. Update turns the
 * faction's production income into points through AddProduction, and FinishManufactureItem removes
 * finished orders and hands them to the item's OnManufacture. Init must run first, because almost
 * every member reads the faction stored there. After loading, a post-read callback rebuilds the
 * queue from the fields of version-1 saves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using System.Collections;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Common.Entities.Items
{
    [SerializeType(Version = 2)]
    public class ItemManufacturing
	{
		[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
		public class ManufactureQueueItem
		{
			public IManufacturable Item;

			public int AccumulatedPoints;

			public ManufactureQueueItem(IManufacturable item, int accumulatedPoints = 0)
			{
				Item = item;
				AccumulatedPoints = accumulatedPoints;
			}

			/// <summary>
			/// Leaves Item null and AccumulatedPoints at 0.
			/// </summary>
			public ManufactureQueueItem()
			{
			}
		}

		public enum ManufactureFailureReason
		{
			None,
			NotEnoughResources,
			NotEnoughSpace,
			NotManufacturable,
			NotUnlocked,
			NotEnoughSpaceVehicleBay
		}

		public delegate void ManufactureEventHandler(IManufacturable item);

		public delegate void ManufactureOrderEventHandler(ManufactureQueueItem item, int index);

		public delegate void ManufactureQueueEventHandler(ManufactureQueueItem item);

		[SerializeMember]
		private float _accumulatedManufacturePoints;

		[SerializeMember]
		private List<ManufactureQueueItem> _queue = new List<ManufactureQueueItem>();

		public List<ManufactureQueueItem> Queue => _queue;

		public List<IManufacturable> ManufacturableItems { get; private set; } = new List<IManufacturable>();

		[SerializeMember(PreviousNames = new[]
		{
			"_manufactureQueue"
		})]
		private List<IManufacturable> _oldManufactureQueue = new List<IManufacturable>();

		[SerializeMember]
		public IManufacturable CurrentItem { get; private set; }

		/// <summary>
		/// The head of the queue is the order being worked on. It is null when the queue is empty.
		/// </summary>
		public ManufactureQueueItem Current
		{
			get
			{
				return Queue.Count > 0 ? Queue[0] : null;
			}
		}

		public int Count => Queue.Count;

		private GeoFaction _faction;

		/// <summary>
		/// Copied from the faction def's UseHavenManufacturing in Init. When true, ordering and
		/// cancelling do not touch the wallet.
		/// </summary>
		public bool UseFactoryManufacturing { get; private set; }


		public Action OnQueueReordered;

		public event ManufactureOrderEventHandler OnItemAdded;

		public event ManufactureOrderEventHandler OnItemRemoved;

		public event ManufactureQueueEventHandler OnItemCompleted;

		public event ManufactureQueueEventHandler OnItemStarted;

		public event ManufactureEventHandler OnNewManufacturableItemsAdded;

		/// <summary>
		/// Fraction from 0 to 1 for the head order, or 0 when nothing is queued.
		/// </summary>
		public float Progress
		{
			get
			{
				return Current != null ? GetProgress(Current) : 0.0f;
			}
		}

		public float TotalTimeHours
		{
			get
			{
				return Current != null ? GetTotalTimeHours(Current.Item) : 0.0f;
			}
		}

		public TimeUnit TotalTime
		{
			get
			{
				return Current != null ? GetTotalTime(Current.Item) : TimeUnit.Invalid;
			}
		}

		public TimeUnit TimeLeft => GetTotalTimeLeft();

		public ItemManufacturing Init(GeoFaction faction)
		{
			_faction = faction;
			SetInitialAvailableItems();
			// SetInitialAvailableItems reads the stored faction, so _faction must be assigned
			// before it.
			UseFactoryManufacturing = faction.Def.UseHavenManufacturing;
			return this;
		}

		public void Uninit()
		{
		}

		/// <summary>
		/// Orders one unit. The price is taken immediately unless factory manufacturing is on.
		/// Zero-cost items, and every item for the viewer faction when GameUtl.BuildInstant is set,
		/// finish at once and never enter the queue, so OnItemAdded is not raised for them. The
		/// callback receives the order and whether it was instant.
		/// </summary>
		public ManufactureQueueItem ManufactureItem(IManufacturable item, Action<ManufactureQueueItem, bool> itemAddedCallback = null)
		{
			if (!UseFactoryManufacturing)
			{
				_faction.Wallet.Take(item.ManufacturePrice, OperationReason.Purchase);
				var amplitude = AmplitudeWebClient.Instance;
				if (amplitude.Enabled)
				{
					amplitude.OnResourcesTaken(item.ManufacturePrice, "Manufacture");
				}
			}
			bool instant = item.GetCostInManufacturePoints(_faction) == 0.0f;
			if (GameUtl.BuildInstant && _faction.IsViewerFaction)
				instant = true;
			ManufactureQueueItem manufactureQueueItem = new ManufactureQueueItem(item);
			if (instant)
			{
				FinishManufactureItem(manufactureQueueItem);
			}
			else
			{
				// OnItemStarted fires only when the queue was empty, because the new order becomes
				// the head. It is raised before the order is appended.
				if (Current == null)
					OnItemStarted?.Invoke(manufactureQueueItem);
				Queue.Add(manufactureQueueItem);
				OnItemAdded?.Invoke(manufactureQueueItem, Queue.Count - 1);
			}
			itemAddedCallback?.Invoke(manufactureQueueItem, instant);
			return manufactureQueueItem;
		}

		/// <summary>
		/// Moves an order to the head. Accumulated points stay with each order, and OnItemStarted
		/// is not raised here.
		/// </summary>
		public void PutInFromOfQueue(ManufactureQueueItem element)
		{
			if (element != Current)
			{
				Queue.Remove(element);
				Queue.Insert(0, element);
				OnQueueReordered?.Invoke();
			}
		}

		/// <summary>
		/// Refunds the full ManufacturePrice whatever the order's accumulated progress, unless
		/// factory manufacturing is on. An index outside the queue makes the list indexer throw.
		/// </summary>
		public void Cancel(int index)
		{
			IManufacturable item = _queue[index].Item;
			ManufactureQueueItem arg = _queue[index];
			_queue.RemoveAt(index);
			if (!UseFactoryManufacturing)
			{
				_faction.Wallet.Give(item.ManufacturePrice, OperationReason.Scrap);
				var amplitude = AmplitudeWebClient.Instance;
				if (amplitude.Enabled)
				{
					amplitude.OnResourcesGiven(item.ManufacturePrice, "ManufactureScrap");
				}
			}

			OnItemRemoved?.Invoke(arg, index);
		}

		/// <summary>
		/// Adds an item only if it is not already listed and its RelatedItemDef carries the
		/// manufacturable tag. The event fires only for a real addition.
		/// </summary>
		public void AddAvailableItem(IManufacturable item)
		{
			var sharedData = GameUtl.GameComponent<SharedData>();
			if (!ManufacturableItems.Contains(item) && item.RelatedItemDef.Tags.Contains(sharedData.SharedGameTags.ManufacturableTag))
			{
				ManufacturableItems.Add(item);
				OnNewManufacturableItemsAdded?.Invoke(item);
			}
		}

		public bool RemoveAvailableItem(IManufacturable item)
		{
			return ManufacturableItems.Remove(item);
		}


		/// <summary>
		/// Unlocks every manufacturable ItemDef carrying the specialization's class tag that is not
		/// listed yet. No OnNewManufacturableItemsAdded event is raised.
		/// </summary>
		private void OnSpecializationAdded(SpecializationDef spec)
		{
			ManufacturableItems.AddRange(GetFilteredItems((ItemDef i) => i.Tags.Contains(spec.ClassTag) && !ManufacturableItems.Contains(i)));
		}

		private IEnumerable<ItemDef> GetFilteredItems(Predicate<ItemDef> filter)
		{
			var defRepository = GameUtl.GameComponent<DefRepository>();
			var sharedData = GameUtl.GameComponent<SharedData>();
			var manufacturableTag = sharedData.SharedGameTags.ManufacturableTag;
			// Scans every ItemDef in the DefRepository. Only items with the manufacturable tag
			// reach the caller's filter.
			return defRepository.GetAllDefs<ItemDef>().Where(i => i.Tags.Contains(manufacturableTag) && filter(i));
		}

		public bool Contains(IManufacturable item)
		{
			return Queue.Any(t => t.Item == item);
		}

		private void SetInitialAvailableItems()
		{
			ManufacturableItems = new List<IManufacturable>();
			if (_faction.Def.StartingManufacturableItems != null)
			{
				// Sorts by DisplayPriority in ascending order. Items without a ViewElementDef get
				// int.MaxValue and so sort last.
				ManufacturableItems.AddRange(_faction.Def.StartingManufacturableItems.OrderBy(i => i.RelatedItemDef.ViewElementDef?.DisplayPriority ?? int.MaxValue));
			}
		}

		/// <summary>
		/// Returns the production left unused. With propagate false, only the head order receives
		/// points. Otherwise the points flow down the queue. For example, 10 points with the head
		/// at 6 of 10 and the next order costing 20: the head takes 4 and finishes, the next takes
		/// 6, and 0 is returned.
		/// </summary>
		public int AddProduction(int production, bool propagate = true)
		{
			int remaining = production;
			if (!propagate)
			{
				if (Current != null)
				{
					remaining = AddProductionToItem(Current, production);
				}
				return remaining;
			}
			// The loop runs over a copy, because finishing an order removes it from Queue during
			// the loop.
			List<ManufactureQueueItem> queueCopy = new List<ManufactureQueueItem>(Queue);
			foreach (ManufactureQueueItem item in queueCopy)
			{
				remaining = AddProductionToItem(item, remaining);
				if (remaining <= 0)
				{
					break;
				}
			}
			return remaining;
		}

		private int AddProductionToItem(ManufactureQueueItem element, int production)
		{
			// The cost is rounded to whole points (9.6 becomes 10), and AccumulatedPoints is
			// capped at that value. The return is the part of production that did not fit.
			int cost = Mathf.RoundToInt(element.Item.GetCostInManufacturePoints(_faction));
			int previousPoints = element.AccumulatedPoints;
			element.AccumulatedPoints = Mathf.Min(cost, element.AccumulatedPoints + production);
			int result = production - (element.AccumulatedPoints - previousPoints);
			// Finishes the order on the exact match produced by the cap above.
			if (element.AccumulatedPoints == cost)
			{
				FinishManufactureItem(element);
			}
			return result;
		}

		/// <summary>
		/// Time is cost divided by the faction's production rate, read as hours. For example, cost
		/// 120 at rate 10 gives 12 hours. A rate of 0 or less returns Invalid.
		/// </summary>
		public TimeUnit GetTotalTime(IManufacturable item)
		{
			float productionRate = _faction.ResourceIncome.GetTotalResouce(ResourceType.Production).Value;
			if (productionRate <= 0.0f)
			{
				return TimeUnit.Invalid;
			}
			return TimeUnit.FromHours(item.GetCostInManufacturePoints(_faction) / productionRate);
		}

		/// <summary>
		/// Same formula, but a non-positive rate returns float.MaxValue instead of Invalid.
		/// </summary>
		public float GetTotalTimeHours(IManufacturable item)
		{
			float productionRate = _faction.ResourceIncome.GetTotalResouce(ResourceType.Production).Value;
			if (productionRate <= 0.0f)
			{
				return float.MaxValue;
			}
			return item.GetCostInManufacturePoints(_faction) / productionRate;
		}

		public TimeUnit GetTotalTimeLeft()
		{
			return GetTotalTimeLeft(Current);
		}

		/// <summary>
		/// Scales total time by the remaining fraction. For example, a 12-hour order at progress
		/// 0.25 leaves 9 hours. A null order or an invalid total returns Invalid.
		/// </summary>
		public TimeUnit GetTotalTimeLeft(ItemManufacturing.ManufactureQueueItem queueElement)
		{
			if (queueElement == null)
			{
				return TimeUnit.Invalid;
			}
			TimeUnit total = GetTotalTime(queueElement.Item);
			if (total == TimeUnit.Invalid)
			{
				return total;
			}
			float progress = GetProgress(queueElement);
			return total * (1.0f - progress);
		}

		public float GetProgress(ManufactureQueueItem queueElement)
        {
            if (queueElement == null)
            {
                return 0.0f;
            }

            float cost = queueElement.Item.GetCostInManufacturePoints(_faction);
            // The fraction is clamped to 0..1. A zero cost yields 0 to avoid dividing by zero.
            return cost != 0.0f ? Mathf.Clamp01(queueElement.AccumulatedPoints / cost) : 0.0f;
        }

		/// <summary>
		/// Sent only for the viewer faction while analytics is enabled. It reports the def name,
		/// the cost truncated to int as time, and the current production rate.
		/// </summary>
		private void SendOnManufactureEndTelemetryEvent(IManufacturable item)
		{
			if (_faction.IsViewerFaction)
			{
				var amplitude = AmplitudeWebClient.Instance;
				if (amplitude.Enabled)
				{
					int time = (int)item.GetCostInManufacturePoints(_faction);
					ResourceUnit totalResouce = _faction.ResourceIncome.GetTotalResouce(ResourceType.Production);
					amplitude.OnManufactureEnd(item.RelatedItemDef.name, time, (int)totalResouce.Value);
				}
			}
		}

		/// <summary>
		/// Adds one rounded production rate per call. If that changes the head, OnItemStarted fires
		/// once for the new head, even when several orders finished in the same call.
		/// </summary>
		public void Update()
		{
			if (Current == null) {
				return;
			}
			ManufactureQueueItem current = Current;
			int production = Mathf.RoundToInt(_faction.ResourceIncome.GetTotalResouce(ResourceType.Production).Value);
			AddProduction(production);
			if (Current != null && current != Current)
			{
				OnItemStarted?.Invoke(Current);
			}
		}

		/// <summary>
		/// Removal does nothing for instant orders, which were never queued. OnItemCompleted fires
		/// before OnManufacture delivers the item.
		/// </summary>
		private void FinishManufactureItem(ManufactureQueueItem element)
		{
			_queue.Remove(element);
			OnItemCompleted?.Invoke(element);
			element.Item.OnManufacture(_faction);
			SendOnManufactureEndTelemetryEvent(element.Item);
		}

		/// <summary>
		/// Unlocked TacticalItemDefs, excluding those tagged as vehicles or Anu mutations.
		/// </summary>
		public IEnumerable<TacticalItemDef> GetEquipment()
		{
			SharedData sharedData = GameUtl.GameComponent<SharedData>();
			return from t in ManufacturableItems.OfType<TacticalItemDef>()
				where !t.Tags.Contains(sharedData.SharedGameTags.VehicleTag)
				&& !t.Tags.Contains(sharedData.SharedGameTags.AnuMutationTag)
				select t;
		}

		public IEnumerable<GroundVehicleItemDef> GetGroundVehicles()
		{
			return ManufacturableItems.OfType<GroundVehicleItemDef>();
		}

		public IEnumerable<VehicleItemDef> GetAircraftVehicles()
		{
			return ManufacturableItems.OfType<VehicleItemDef>();
		}

		[SerializeCallback(Kind = SerializationCallback.PostRead)]
		private void OnPostSerialize(SerializedObjectData serObj) 
		{
			// Version-1 data is read in reverse list order: old [A, B, C] becomes queue C, B, A.
			// The old current item is then inserted at the head with its rounded points, so X
			// gives X, C, B, A.
			if (serObj.SerializedVersion < 2)
			{
				for (int i = _oldManufactureQueue.Count - 1; i >= 0; i--)
				{
					Queue.Add(new ManufactureQueueItem(_oldManufactureQueue[i]));
				}
				_oldManufactureQueue.Clear();
				if (CurrentItem != null)
				{
					Queue.Insert(0, new ManufactureQueueItem(CurrentItem, Mathf.RoundToInt(_accumulatedManufacturePoints)));
					_accumulatedManufacturePoints = 0f;
					CurrentItem = null;
				}
			}
		}
	}
}
