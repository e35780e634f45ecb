namespace PhoenixPoint.Common.Levels.Params
{
	/// <summary>
	/// Represents the reason why the geoscape menu has been entered.
	/// </summary>
	public enum MenuEnterReason
	{
		/// <summary>
		/// Reason has not been specified, default scenario will be applied.
		/// </summary>
		None = 0,
		/// <summary>
		/// Forces the player to sign in to an account.
		/// </summary>
		ForceUserSignIn = 1,
		/// <summary>
		/// The user has signed out of their account.
		/// </summary>
		UserSignedOut = 2,
		/// <summary>
		/// An error has occurred while loading a required level and to proceed the game should return to the menu.
		/// </summary>
		ErrorLoadingLevel = 3
	}
}
