namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Types of external accounts supported
	/// </summary>
	public enum ExternalAccountType
	{
		/// <summary>
		/// Account from the Epic Games Store.
		/// </summary>
		Epic = 0,
		/// <summary>
		/// Account from Steam.
		/// </summary>
		Steam = 1
	}

	/// <summary>
	/// Types of external credentials supported
	/// </summary>
	public enum ExternalCredentialType
	{
		/// <summary>
		/// Epic Games Account Access Token
		/// </summary>
		Epic = 0,
		/// <summary>
		/// Steam encrypted application ticket
		/// </summary>
		SteamAppTicket = 1
	}

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for notifications that comes from <see cref="ConnectInterface.AddNotifyAuthExpiration" />
	/// </summary>
	public delegate void OnAuthExpirationCallback(AuthExpirationCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="ConnectInterface.CreateUser" />
	/// </summary>
	public delegate void OnCreateUserCallback(CreateUserCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="ConnectInterface.LinkAccount" />
	/// </summary>
	public delegate void OnLinkAccountCallback(LinkAccountCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="ConnectInterface.Login" />
	/// </summary>
	public delegate void OnLoginCallback(LoginCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for notifications that come from <see cref="ConnectInterface.AddNotifyLoginStatusChanged" />
	/// </summary>
	public delegate void OnLoginStatusChangedCallback(LoginStatusChangedCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="ConnectInterface.QueryExternalAccountMappings" />
	/// </summary>
	public delegate void OnQueryExternalAccountMappingsCallback(QueryExternalAccountMappingsCallbackInfo data);
}
