namespace Epic.OnlineServices.Metrics
{
	/// <summary>
	/// List of possible EOS account types
	/// </summary>
	public enum MetricsAccountIdType
	{
		/// <summary>
		/// Epic AccountId
		/// </summary>
		Epic = 0,
		/// <summary>
		/// External platform specific AccountId
		/// </summary>
		External = 1
	}

	/// <summary>
	/// Possible types of user controllers. Used only for manual overrides.<br />
	/// Unknown ControllerType is used when the type can't be determined by EOS
	/// </summary>
	public enum UserControllerType
	{
		/// <summary>
		/// Zero, so a default-initialised controller type reads as Unknown.
		/// </summary>
		Unknown = 0,
		MouseKeyboard = 1,
		GamepadControl = 2,
		TouchControl = 3
	}
}
