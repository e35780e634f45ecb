namespace PhoenixPoint.Common.Levels.Params
{
	/// <summary>
	/// Describes the result of the geoscape game.
	/// </summary>
	public enum GeoscapeGameOutcome
	{
		/// <summary>
		/// Phoenix Faction wins the game.
		/// </summary>
		PhoenixVictory = 0,
		/// <summary>
		/// New Jericho Faction wins the game.
		/// </summary>
		NewJerichoVictory = 1,
		/// <summary>
		/// Anu Faction wins the game.
		/// </summary>
		AnuVictory = 2,
		/// <summary>
		/// Synedrion Faction wins the game.
		/// </summary>
		SynedrionVictory = 3,
		/// <summary>
		/// Phoenix Faction loses the game.
		/// </summary>
		Defeat = 4
	}
}
