/*
 * Value describing cover seen from a source: its type, the raycast hit that found it, and the
 * direction from the source.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

public struct CoverInfo
{
	public CoverType CoverType;

	public RaycastHit Hit;

	public Vector3 DirectionFromSource;

	public static readonly CoverInfo NoCover = new CoverInfo
	{
		CoverType = CoverType.None
	};

	public override string ToString()
	{
		return $"CoverInfo: Dir-{DirectionFromSource}, Type-{CoverType}, Hit-'{Hit.collider?.name}'";
	}
}
