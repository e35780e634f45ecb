/*
 * Kinds of travel along a path, numbered 0 to 8 with None as zero.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public enum TravelType
	{
		None = 0,
		Sprint = 1,
		TurnInPlace = 2,
		Climb = 3,
		DropDown = 4,
		Mount = 5,
		Shoot = 6,
		Aim = 7,
		AimedTurn = 8
	}
}
