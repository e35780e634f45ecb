using System;

namespace Epic.OnlineServices.Sessions
{
	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.DestroySession" />
	/// </summary>
	public delegate void OnDestroySessionCallback(DestroySessionCallbackInfo data);

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.EndSession" />
	/// </summary>
	public delegate void OnEndSessionCallback(EndSessionCallbackInfo data);

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.JoinSessionById" />
	/// </summary>
	public delegate void OnJoinSessionCallback(JoinSessionCallbackInfo data);

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.RegisterPlayers" />
	/// </summary>
	public delegate void OnRegisterPlayersCallback(RegisterPlayersCallbackInfo data);

	/// <param name="data">A structure containing the output data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.SendInvite" />
	/// </summary>
	public delegate void OnSendInviteCallback(SendInviteCallbackInfo data);

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks called when session invite is received.
	/// </summary>
	public delegate void OnSessionInviteReceivedCallback(SessionInviteReceivedCallbackInfo data);

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.StartSession" />
	/// </summary>
	public delegate void OnStartSessionCallback(StartSessionCallbackInfo data);

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.UnregisterPlayers" />
	/// </summary>
	public delegate void OnUnregisterPlayersCallback(UnregisterPlayersCallbackInfo data);

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionsInterface.UpdateSession" />
	/// </summary>
	public delegate void OnUpdateSessionCallback(UpdateSessionCallbackInfo data);

	/// <summary>
	/// The current availability setting for a particular session
	/// </summary>
	public enum OnlineSessionPermissionLevel
	{
		/// <summary>
		/// Will advertise the session in searches and join by presence
		/// </summary>
		PublicAdvertised = 0,
		/// <summary>
		/// Will not advertise the session, but will allow join by presence
		/// </summary>
		JoinViaPresence = 1,
		/// <summary>
		/// Will not advertise the session, and will not allow joining via presence.<br />
		/// Players can only join this game via PSN invites
		/// </summary>
		InviteOnly = 2
	}

	/// <summary>
	/// Whether to make game attributes visible to users
	/// </summary>
	public enum SessionAttributeAdvertisementType
	{
		/// <summary>
		/// Do not send this attribute information to the back-end<br />
		/// @note Setting DontAdvertise will override whatever the session was created with.
		/// </summary>
		DontAdvertise = 0,
		/// <summary>
		/// Send this attribute information to the back-end,  and return it in searches results
		/// </summary>
		Advertise = 1
	}

	/// <summary>
	/// Strong type of game setting
	/// </summary>
	public enum SessionAttributeType
	{
		/// <summary>
		/// Session attribute is a Boolean
		/// </summary>
		Boolean = 0,
		/// <summary>
		/// Session attribute is a 64 bit integer
		/// </summary>
		Int64 = 1,
		/// <summary>
		/// Session attribute is a double
		/// </summary>
		Double = 2,
		/// <summary>
		/// Session attribute is a string
		/// </summary>
		String = 3
	}

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="SessionSearchInterface.Find" />
	/// </summary>
	public delegate void SessionSearchOnFindCallback(SessionSearchFindCallbackInfo data);
}
