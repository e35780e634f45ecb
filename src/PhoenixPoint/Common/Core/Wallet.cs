using System;
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// Main resources deposit of PP.
	/// </summary>
	[SerializeType(Embedded = true)]
	public class Wallet
	{
		/// <summary>
		/// Shared scratch pack that carries the diff passed to ResourcesChanged. Every operation
		/// that fills it clears it again right after raising the event, so it is empty between
		/// calls and is not safe for reentrant or concurrent use.
		/// </summary>
		private static readonly ResourcePack ResourcePack2Cache = new ResourcePack();

		[SerializeMember]
		private readonly Dictionary<ResourceType, ResourceUnit> _resources = new Dictionary<ResourceType, ResourceUnit>();

		private const bool CanGoBelowZero = false;
		private const bool CanAccumilateProduction = false;

		/// <summary>
		/// Gets the specified resource from the wallet.
		/// DO NOT MODIFY THIS RESOURCE.
		/// </summary>
		/// <returns>Requested resource.</returns>
		/// <exception cref="KeyNotFoundException">Called with the <see cref="ResourceType"/> that does not exist.</exception>
		public ResourceUnit this[ResourceType type]
		{
			get
			{
				// Throws KeyNotFoundException only for a type missing from the dictionary. The
				// constructor adds every ResourceType value, so a defined type is always present.
				return this._resources[type];
			}
		}

		/// <summary>
		/// Check to see if wallet has enough resources of the same type as the supplied resource.
		/// </summary>
		/// <returns>True if the wallet has enough required resource.</returns>
		/// <exception cref="KeyNotFoundException">Called with the <see cref="ResourceType"/> that does not exist.</exception>
		public bool HasResources(ResourceUnit resource)
		{
			// Compares the whole stored unit against the requested unit of the same type.
			return this._resources[resource.Type] >= resource;
		}

		/// <summary>
		/// Check to see if wallet has enough resources for the specified resource pack.
		/// </summary>
		/// <returns>True if the wallet has enough required resources.</returns>
		public bool HasResources(ResourcePack pack)
		{
			return pack.All(new Func<ResourceUnit, bool>(this.HasResources));
		}

		/// <summary>
		/// Takes (subtracts) the specified resource from the wallet.
		/// </summary>
		/// <returns>True if the wallet had that resource.</returns>
		public bool Take(ResourceUnit resource, OperationReason reason)
		{
			// Research and Production are never stored. Taking them succeeds without changing
			// anything or raising the event.
			if (!this.CanAccumilateResource(resource.Type))
			{
				return true;
			}
			if (!this.HasResources(resource))
			{
				return false;
			}
			// Caps the amount taken at the current stock. After the HasResources check this should
			// leave the amount unchanged.
			resource.Value = Math.Min(resource.Value, this._resources[resource.Type].Value);
			this._resources[resource.Type] -= resource;
			// The listener receives a negative diff: taking 5 reports -5.
			Wallet.ResourcePack2Cache.Add(resource * -1f);
			Wallet.ResourcesChangedEventHandler resourcesChanged = this.ResourcesChanged;
			if (resourcesChanged != null)
			{
				resourcesChanged(this, Wallet.ResourcePack2Cache, reason);
			}
			Wallet.ResourcePack2Cache.Clear();
			return true;
		}

		/// <summary>
		/// Takes (subtract) the specified resource pack from the wallet.
		/// </summary>
		/// <returns>True if the wallet had enough of every stored resource in the pack.</returns>
		public bool Take(ResourcePack pack, OperationReason reason)
		{
			// Nothing is taken unless the wallet can cover every unit it stores. Research and
			// Production units are not stored, so they are not checked, as in the single-unit Take.
			if (!pack.All(u => !this.CanAccumilateResource(u.Type) || this.HasResources(u)))
			{
				return false;
			}
			Wallet.ResourcesChangedEventHandler resourcesChangedEventHandler = this.ResourcesChanged;
			// Listeners are detached while each unit is taken so they get one combined event
			// instead of one per unit. They must be restored before the event is raised below.
			this.ResourcesChanged = null;
			using (IEnumerator<ResourceUnit> enumerator = pack.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceUnit resource = enumerator.Current;
					this.Take(resource, reason);
				}
			}
			this.ResourcesChanged = resourcesChangedEventHandler;
			// The reported diff is the whole pack negated, built from the pack rather than from
			// what each unit actually took.
			Wallet.ResourcePack2Cache.AddRange(from s in pack
											   select new ResourceUnit(s.Type, s.Value * -1f));
			Wallet.ResourcesChangedEventHandler resourcesChanged = this.ResourcesChanged;
			if (resourcesChanged != null)
			{
				resourcesChanged(this, Wallet.ResourcePack2Cache, reason);
			}
			Wallet.ResourcePack2Cache.Clear();
			return true;
		}

		/// <summary>
		/// Check if the wallet can have more than zero resources of the specified type.
		/// </summary>
		/// <returns>False for research and production, true for all other.</returns>
		public bool CanAccumilateResource(ResourceType type)
		{
			// Only these two types are refused; every other ResourceType is kept in the wallet.
			return type != ResourceType.Research && type != ResourceType.Production;
		}

		/// <summary>
		///  Remove all the resources from the wallet.
		/// </summary>
		public void Clear(OperationReason reason)
		{
			// Iterates over a snapshot because the loop writes back into the dictionary.
			// Subtracting each value from itself leaves every type at zero.
			foreach (KeyValuePair<ResourceType, ResourceUnit> item in this._resources.ToArray<KeyValuePair<ResourceType, ResourceUnit>>())
			{
				this._resources[item.Key] -= item.Value;
			}
			Wallet.ResourcesChangedEventHandler resourcesChanged = this.ResourcesChanged;
			if (resourcesChanged != null)
			{
				// Nothing is added to the scratch pack before this call, so the diff passed here
				// is whatever the pack holds at that moment.
				resourcesChanged(this, Wallet.ResourcePack2Cache, reason);
			}
			Wallet.ResourcePack2Cache.Clear();
		}

		/// <summary>
		/// Adds the specified resource to the wallet.
		/// </summary>
		/// <returns>Always true.</returns>
		public bool Give(ResourceUnit resource, OperationReason reason)
		{
			// Giving Research or Production is a no-op that still reports success.
			if (!this.CanAccumilateResource(resource.Type))
			{
				return true;
			}
			this._resources[resource.Type] += resource;
			Wallet.ResourcePack2Cache.Add(resource);
			Wallet.ResourcesChangedEventHandler resourcesChanged = this.ResourcesChanged;
			if (resourcesChanged != null)
			{
				resourcesChanged(this, Wallet.ResourcePack2Cache, reason);
			}
			Wallet.ResourcePack2Cache.Clear();
			return true;
		}

		/// <summary>
		/// Adds the specified resources to the wallet.
		/// </summary>
		/// <returns>Always true.</returns>
		public bool Give(ResourcePack pack, OperationReason reason)
		{
			// Listeners are suppressed during the per-unit gives, then notified once with the
			// original pack as the diff.
			Wallet.ResourcesChangedEventHandler resourcesChangedEventHandler = this.ResourcesChanged;
			this.ResourcesChanged = null;
			using (IEnumerator<ResourceUnit> enumerator = pack.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceUnit resource = enumerator.Current;
					this.Give(resource, reason);
				}
			}
			this.ResourcesChanged = resourcesChangedEventHandler;
			Wallet.ResourcesChangedEventHandler resourcesChanged = this.ResourcesChanged;
			if (resourcesChanged != null)
			{
				resourcesChanged(this, pack, reason);
			}
			return true;
		}

		/// <summary>
		/// Applies the specific resource difference to this wallet's resources.
		/// </summary>
		/// <returns>Always true.</returns>
		public bool Apply(ResourceUnit diff, OperationReason reason)
		{
			if (!this.CanAccumilateResource(diff.Type))
			{
				return true;
			}
			// The diff may be negative. The result is clamped to zero below so the stock never
			// goes under zero, but the event still reports the unclamped diff. For example, stock
			// 3 with a diff of -5 ends at 0 while -5 is reported.
			this._resources[diff.Type] += diff;
			ResourceUnit value = this._resources[diff.Type];
			if (value.Value < 0f)
			{
				this._resources[diff.Type] = new ResourceUnit(value.Type, 0f);
			}
			Wallet.ResourcePack2Cache.Add(diff);
			Wallet.ResourcesChangedEventHandler resourcesChanged = this.ResourcesChanged;
			if (resourcesChanged != null)
			{
				resourcesChanged(this, Wallet.ResourcePack2Cache, reason);
			}
			Wallet.ResourcePack2Cache.Clear();
			return true;
		}

		/// <summary>
		/// Applies the specific resource difference pack to this wallet's resources.
		/// </summary>
		/// <returns>Always true.</returns>
		public bool Apply(ResourcePack diffPack, OperationReason reason)
		{
			// As with Give, this raises a single event carrying the original diff pack once every
			// unit is applied.
			Wallet.ResourcesChangedEventHandler resourcesChangedEventHandler = this.ResourcesChanged;
			this.ResourcesChanged = null;
			using (IEnumerator<ResourceUnit> enumerator = diffPack.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceUnit resource = enumerator.Current;
					this.Apply(resource, reason);
				}
			}
			this.ResourcesChanged = resourcesChangedEventHandler;
			Wallet.ResourcesChangedEventHandler resourcesChanged = this.ResourcesChanged;
			if (resourcesChanged != null)
			{
				resourcesChanged(this, diffPack, reason);
			}
			return true;
		}

		/// <summary>
		/// Copy all resources from another wallet.
		/// </summary>
		public void CopyFrom(Wallet other)
		{
			// Overwrites only the types present in the other wallet and raises no ResourcesChanged
			// event.
			foreach (KeyValuePair<ResourceType, ResourceUnit> otherRes in other._resources)
			{
				this._resources[otherRes.Key] = otherRes.Value;
			}
		}

		public event Wallet.ResourcesChangedEventHandler ResourcesChanged;

		/// <summary>
		/// Constructor for the wallet, starting with zero of every resource type.
		/// </summary>
		public Wallet()
		{
			// Seeds every enum value at zero so the indexer and HasResources find every defined
			// type.
			foreach (ResourceType type in (ResourceType[])Enum.GetValues(typeof(ResourceType)))
			{
				this._resources.Add(type, new ResourceUnit(type, 0f));
			}
		}

		public delegate void ResourcesChangedEventHandler(Wallet wallet, ResourcePack diff, OperationReason reason);
	}
}
