/*
 * Turn-in-place animation segments; values 5 and 6 are skipped, so the one-shot turns start at 7.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public enum TurnInPlaceSegmentType
	{
		None = 0,
		Start = 1,
		LeftLoop = 2,
		RightLoop = 3,
		Stop = 4,
		LeftOneShot90 = 7,
		RightOneShot90 = 8,
		LeftOneShot180 = 9,
		RightOneShot180 = 10
	}
}
