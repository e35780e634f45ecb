/*
 * Sprint animation segments; the Alt variants 44, 55 and 66 repeat their base value's digit (4, 5,
 * 6), while the other values run from 0 to 13.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors
{
	public enum SprintSegmentType
	{
		None = 0,
		RunStart = 1,
		RunLoop = 2,
		RunStop = 3,
		JumpOverLowWall = 4,
		JumpOverLowWallAlt = 44,
		ClimbUpLowObject = 5,
		ClimbUpLowObjectAlt = 55,
		ClimbDownLowObject = 6,
		ClimbDownLowObjectAlt = 66,
		SkidLeft = 7,
		SkidRight = 8,
		RamPrepare = 9,
		RamStart = 10,
		RamLoop = 11,
		RamStop = 12,
		RamFinish = 13
	}
}
