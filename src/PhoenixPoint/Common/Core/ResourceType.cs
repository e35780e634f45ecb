/*
 * Each resource holds its own bit, from 1 up to 256.
 */
namespace PhoenixPoint.Common.Core
{
	public enum ResourceType
	{
		None = 0,
		Supplies = 1,
		Materials = 2,
		Tech = 4,
		AICore1 = 8,
		AICore2 = 16,
		AICore3 = 32,
		Research = 64,
		Production = 128,
		Mutagen = 256
	}
}
