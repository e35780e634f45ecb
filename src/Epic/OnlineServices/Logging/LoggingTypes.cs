namespace Epic.OnlineServices.Logging
{
	/// <summary>
	/// The type of function invoked when log messages are received.
	/// </summary>
	///<param name="message">
	/// A structure containing information about a log message.<br />
	/// Note: A copy must be made of any information that you wish to be persisted beyond the callback.
	/// </param>
	public delegate void LogMessageFunc(LogMessage message);
}
