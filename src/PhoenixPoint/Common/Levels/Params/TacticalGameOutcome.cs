namespace PhoenixPoint.Common.Levels.Params
{
	/// <summary>
	/// Represents the outcome of a tactical level.
	/// </summary>
	public enum TacticalGameOutcome
	{
		/// <summary>
		/// Represents a win scenario. keywords: won.
		/// </summary>
		Victory = 0,
		/// <summary>
		/// Represents a loss scenario. keywords: lost, dead, lose, failed.
		/// </summary>
		Defeat = 1
	}
}
