namespace PhoenixPoint.Tactical.View
{
	/// <summary>
	/// The ground markers an actor's view def names for its selection and hover cursors.
	/// </summary>
	public static class ActorSelectionUICursorDef
	{
		/// <summary>
		/// The value of a cursor left unset in the def; no marker can be drawn for it.
		/// </summary>
		public const GroundMarkerType Default = GroundMarkerType.Invalid;
	}
}
