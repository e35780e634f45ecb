namespace Epic.OnlineServices.Presence
{
	/// <summary>
	/// Types of updates that a client code will receive, both as notification of updates, and the data
	/// that will be returned.
	/// </summary>
	public enum Status
	{
		/// <summary>
		/// Offline is zero, so a default-initialised Status reads as offline; the other values are
		/// explicit and should keep their numbers.
		/// </summary>
		Offline = 0,
		Online = 1,
		Away = 2,
		ExtendedAway = 3,
		DoNotDisturb = 4
	}

	/// <param name="data">A structure containing the output data.</param>
	/// <summary>
	/// Function prototype for the presence change notification callback
	/// </summary>
	public delegate void OnPresenceChangedCallback(PresenceChangedCallbackInfo data);

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="PresenceInterface.QueryPresence" />
	/// </summary>
	public delegate void OnQueryPresenceCompleteCallback(QueryPresenceCallbackInfo data);

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="PresenceInterface.SetPresence" />
	/// </summary>
	public delegate void SetPresenceCompleteCallback(SetPresenceCallbackInfo data);
}
