namespace Epic.OnlineServices.P2P
{
	/// <summary>
	/// An enumeration of the types of NAT that can be recognized by EOS
	/// </summary>
	public enum NATType
	{
		/// <summary>
		/// We couldn't determine the type of NAT
		/// </summary>
		Unknown,
		/// <summary>
		/// Port forwarding / DMZ
		/// </summary>
		Open,
		/// <summary>
		/// Network address translation
		/// </summary>
		Moderate,
		/// <summary>
		/// Symmetric NAT
		/// </summary>
		Strict
	}

	/// <param name="data">Callback responses will send an <see cref="OnIncomingConnectionRequestInfo" /> structure.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to AddNotifyPeerConnectionRequest
	/// </summary>
	public delegate void OnIncomingConnectionRequestCallback(OnIncomingConnectionRequestInfo data);

	/// <param name="data">Callback responses will send an <see cref="OnQueryNATTypeCompleteInfo" /> structure.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to <see cref="P2PInterface.QueryNATType" />
	/// </summary>
	public delegate void OnQueryNATTypeCompleteCallback(OnQueryNATTypeCompleteInfo data);

	/// <param name="data">Callback responses will send an <see cref="OnRemoteConnectionClosedInfo" /> structure.</param>
	/// <summary>
	/// Function prototype definition for callbacks passed to AddNotifyPeerConnectionClosed
	/// </summary>
	public delegate void OnRemoteConnectionClosedCallback(OnRemoteConnectionClosedInfo data);
}
