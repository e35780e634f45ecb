/*
 * Site kinds numbered in steps of ten; None is zero.
 */
namespace PhoenixPoint.Common.Core
{
	public enum GeoSiteType
	{
		None,
		PhoenixBase = 10,
		Haven = 20,
		Scavenging = 30,
		AlienBase = 40,
		MistGenerator = 50,
		Exploration = 60
	}
}
