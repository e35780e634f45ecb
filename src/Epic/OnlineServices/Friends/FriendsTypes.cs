namespace Epic.OnlineServices.Friends
{
	/// <summary>
	/// Status of the friendship
	/// </summary>
	public enum FriendsStatus
	{
		/// <summary>
		/// No friendship
		/// </summary>
		NotFriends = 0,
		/// <summary>
		/// Outgoing invite, waiting for acceptance
		/// </summary>
		InviteSent = 1,
		/// <summary>
		/// Incoming invite, can accept via <see cref="FriendsInterface.AcceptInvite" />
		/// </summary>
		InviteReceived = 2,
		/// <summary>
		/// The mutual state; InviteSent and InviteReceived are the one-sided pending states between
		/// NotFriends and this.
		/// </summary>
		Friends = 3
	}

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for the callback that is invoked when the request to accept a friend invitation completes
	/// </summary>
	public delegate void OnAcceptInviteCallback(AcceptInviteCallbackInfo data);

	/// <param name="data">A structure containing the output information and result.</param>
	/// <summary>
	/// Function that is invoked when the request to delete a friend from the friends list completes.
	/// </summary>
	public delegate void OnDeleteFriendCallback(DeleteFriendCallbackInfo data);

	/// <param name="data">A structure containinfg the output information and result.</param>
	/// <summary>
	/// The type of function invoked when updates to friends are received.
	/// </summary>
	public delegate void OnFriendsUpdateCallback(OnFriendsUpdateInfo data);

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for the callback that is invoked when the request to query if there are any friend requests to accept completes.
	/// </summary>
	public delegate void OnQueryFriendsCallback(QueryFriendsCallbackInfo data);

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="FriendsInterface.RejectInvite" />
	/// </summary>
	public delegate void OnRejectInviteCallback(RejectInviteCallbackInfo data);

	/// <param name="data">A structure containing the input data</param>
	/// <summary>
	/// Function prototype definition for the callback that is invoked when the request to send a friend invite completes
	/// </summary>
	public delegate void OnSendInviteCallback(SendInviteCallbackInfo data);
}
