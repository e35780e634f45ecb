// Stand-in of Epic Online Services' store (Ecom) interface: it answers unpaid. No catalog item is
// owned, unless a test's own call grants it.
using System.Collections.Generic;
using System.Linq;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Ecom
{
	public sealed class EcomInterface
	{
		private readonly PlatformInterface _platform;
		private readonly HashSet<string> _ownedCatalogItemIds = new HashSet<string>();

		internal EcomInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// For tests only: the store then answers that the item is owned.
		/// </summary>
		public void GrantOwnership(string catalogItemId)
		{
			_ownedCatalogItemIds.Add(catalogItemId);
		}

		public void QueryOwnership(QueryOwnershipOptions options, object clientData, OnQueryOwnershipCallback completionDelegate)
		{
			var info = new QueryOwnershipCallbackInfo
			{
				ResultCode = Result.Success,
				ClientData = clientData,
				LocalUserId = options.LocalUserId,
				ItemOwnership = (options.CatalogItemIds ?? new string[0]).Select(id => new ItemOwnership
				{
					Id = id,
					OwnershipStatus = _ownedCatalogItemIds.Contains(id) ? OwnershipStatus.Owned : OwnershipStatus.NotOwned
				}).ToArray()
			};
			_platform.Queue(() => completionDelegate?.Invoke(info));
		}
	}

	public class QueryOwnershipOptions
	{
		public EpicAccountId LocalUserId { get; set; }
		public string[] CatalogItemIds { get; set; }
	}

	public class ItemOwnership
	{
		public string Id { get; set; }
		public OwnershipStatus OwnershipStatus { get; set; }
	}

	public class QueryOwnershipCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public EpicAccountId LocalUserId { get; set; }
		public ItemOwnership[] ItemOwnership { get; set; }
	}

	public class CheckoutCallbackInfo { }
	public class QueryEntitlementsCallbackInfo { }
	public class QueryOffersCallbackInfo { }
	public class QueryOwnershipTokenCallbackInfo { }
	public class RedeemEntitlementsCallbackInfo { }
}
