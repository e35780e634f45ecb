/*
 * Site states; Destroyed and Abandoned take the distinct bit values 2 and 4.
 */
namespace PhoenixPoint.Common.Core
{
	public enum GeoSiteState
	{
		None,
		Functioning,
		Destroyed = 2,
		Abandoned = 4
	}
}
