/*
 * One bit per quarter turn; Any is 0xF, all four bits.
 */
using System;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	[Flags]
	public enum Rotations
	{
		None = 0,
		Degrees0 = 1,
		Degrees90 = 2,
		Degrees180 = 4,
		Degrees270 = 8,
		Any = 0xF
	}
}
