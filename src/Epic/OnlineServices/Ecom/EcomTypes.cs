namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// This enumeration describes the 'sandbox category', and is considered a bit similar to a durability indicator.
	/// DURABLE entitlements are typically unlocks or upgrades and last forever.
	/// CONSUMABLE entitlements may expend their use count with calls to <see cref="EcomInterface.RedeemEntitlements" />.
	/// OTHER is a value that can be set on Entitlements (<see cref="EntitlementType.Application" />) that are not provided by the Sandbox Catalog.
	/// </summary>
	public enum EcomItemType
	{
		/// <summary>
		/// Durable entitlement that is considered owned
		/// </summary>
		Durable = 0,
		/// <summary>
		/// Cosumable entitlement that can be used for a limited number of times and then is considered redeemed
		/// </summary>
		Consumable = 1,
		/// <summary>
		/// Value 2; neither durable nor consumable, so it has no use count for RedeemEntitlements
		/// to expend.
		/// </summary>
		Other = 2
	}

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for notifications that comes from <see cref="EcomInterface.Checkout" />
	/// </summary>
	public delegate void OnCheckoutCallback(CheckoutCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="EcomInterface.QueryEntitlements" />
	/// </summary>
	public delegate void OnQueryEntitlementsCallback(QueryEntitlementsCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="EcomInterface.QueryOffers" />
	/// </summary>
	public delegate void OnQueryOffersCallback(QueryOffersCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="EcomInterface.QueryOwnership" />
	/// </summary>
	public delegate void OnQueryOwnershipCallback(QueryOwnershipCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="EcomInterface.QueryOwnershipToken" />
	/// </summary>
	public delegate void OnQueryOwnershipTokenCallback(QueryOwnershipTokenCallbackInfo data);

	/// <param name="data">A structure containing the output parameters</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="EcomInterface.RedeemEntitlements" />
	/// </summary>
	public delegate void OnRedeemEntitlementsCallback(RedeemEntitlementsCallbackInfo data);
	
	/// <summary>
	/// Only two states; zero is NotOwned, so a default-initialised or unset status reads as not
	/// owned.
	/// </summary>
	public enum OwnershipStatus
	{
		NotOwned = 0,
		Owned = 1
	}
}
