/*
 * Three ability track sources: primary class, secondary class, personal.
 */
namespace PhoenixPoint.Common.Entities.Characters
{
	public enum AbilityTrackSource
	{
		PrimaryClass = 0,
		SecondaryClass = 1,
		Personal = 2
	}
}
