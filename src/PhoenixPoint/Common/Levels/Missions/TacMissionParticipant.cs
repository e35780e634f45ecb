using System;

namespace PhoenixPoint.Common.Levels.Missions
{
	/// <summary>
	/// Specifies what mission participant <seealso cref="TacMissionParticipantDef" /> definition belongs to.
	/// </summary>
	public enum TacMissionParticipant
	{
		/// <summary>
		/// Definition has not been explicitly set to a participant.
		/// If used in a mission definition, error will be produced when mission is loaded.
		/// </summary>
		None = 0,
		/// <summary>
		/// Player participant.
		/// Automatically generated: true
		/// </summary>
		Player = 1,
		/// <summary>
		/// Intruder participant.
		/// Automatically generated: true if <see cref="TacMissionDef.PlayerParticipants" /> does not include the defintion.
		/// </summary>
		Intruder = 2,
		/// <summary>
		/// Residents participant.
		/// Automatically generated: true, but only if <see cref="TacMissionDef.UseResidents" /> is set to true.
		/// </summary>
		Residents = 3,
		/// <summary>
		/// Environment participant.
		/// </summary>
		Environment = 5
	}
}
