/*
 * Chooses whether a hit aligns to its direction or the surface normal.
 */
namespace PhoenixPoint.Common.Core
{
	public enum HitAlignment
	{
		HitDirection,
		SurfaceNormal
	}
}
