/*
 * Pairs a physics material with a flag saying whether it came from surface blending.
 */
using UnityEngine;

namespace PhoenixPoint.Common.Entities;

public struct SurfaceTypeInfo
{
	public PhysicMaterial PhysicMaterial;

	public bool IsSurfaceBlenderResult;

	public SurfaceTypeInfo(PhysicMaterial pm, bool isSurfaceBlenderResult)
	{
		PhysicMaterial = pm;
		IsSurfaceBlenderResult = isSurfaceBlenderResult;
	}
}
