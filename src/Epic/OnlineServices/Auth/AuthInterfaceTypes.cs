namespace Epic.OnlineServices.Auth
{
	/// <summary>
	/// Supported login credential types.
	/// </summary>
	public enum LoginCredentialType
	{
		/// <summary>
		/// Login using email and password to authenticate.<br />
		/// Unsupported: Will Not Work.<br />
		/// Use this method over the <see cref="LoginCredentialType.Developer" /> type when
		/// accessing the QA environment <seealso cref="Platform.PlatformInterface.Create" />.<br />
		/// <see cref="PasswordLoginOptions.Id" /> is the email and <see cref="PasswordLoginOptions.Token" />
		/// is the password.
		/// </summary>
		Password = 0,
		/// <summary>
		/// Login with exchange code.<br />
		/// Supported for 'Live' and 'Staging' environments only.<br />
		/// Get exchange code from:  <see href="https://www.epicgames.com/id/login?redirectUrl=https://www.epicgames.com/id/api/redirect?clientId=${your_client_id}&amp;responseType=code" />.<br />
		/// <see cref="ExternalCredentialType.Epic" /> will automatically use the OOBE code.
		/// </summary>
		ExchangeCode = 1,
		/// <summary>
		/// Login using 'device id' one-time credentials.
		/// </summary>
		DeviceAuth = 2,
		/// <summary>
		/// Login using device code.<br />
		/// Supported for 'Live' and 'Staging' environments only.<br />
		/// <see href="https://github.com/EpicGames/EOS-example-device-code">Example usage</see>
		/// </summary>
		DeviceCode = 3,
		/// <summary>
		/// Login using developer authentication credentials.<br />
		/// Developer Authentication Tool must be running and accessible.<br />
		/// <see cref="LoginOptions.Id" /> is the 'address:port' to access the Developer Authentication Tool<br />
		/// <see cref="LoginOptions.Token" /> is the credential name entered in the credential field
		/// <example>example: address "localhost:6300" credential name "EosTest123"</example>
		/// </summary>
		Developer = 4
	}

	/// <summary>
	/// Which party a token was issued to: the client application itself or a signed-in user.
	/// </summary>
	public enum AuthTokenType
	{
		Client = 0,
		User = 1
	}

	/// <summary>
	/// Each one-shot callback here receives a single info object describing the result of its
	/// request.
	/// </summary>
	public delegate void OnCreateDeviceAuthCallback(CreateDeviceAuthCallbackInfo data);

	public delegate void OnDeleteDeviceAuthCallback(DeleteDeviceAuthCallbackInfo data);

	/// <summary>
	/// Connect declares its own OnLoginCallback, so qualify the name when both namespaces are
	/// imported.
	/// </summary>
	public delegate void OnLoginCallback(LoginCallbackInfo data);

	/// <summary>
	/// This name also exists in Connect; it is a notification on login status changes, not a
	/// request result.
	/// </summary>
	public delegate void OnLoginStatusChangedCallback(LoginStatusChangedCallbackInfo data);

	public delegate void OnLogoutCallback(LogoutCallbackInfo data);

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for notifications that comes from <see cref="AuthInterface.VerifyUserAuth" />
	/// </summary>
	public delegate void OnVerifyUserAuthCallback(VerifyUserAuthCallbackInfo data);
}
