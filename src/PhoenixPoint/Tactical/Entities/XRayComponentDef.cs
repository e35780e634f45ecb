/*
 * Empty definition type that lets XRayComponent be created and configured as a def asset.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	[CreateAssetMenu(fileName = "XRayComponentDef", menuName = "Defs/Characters/XRayComponentDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class XRayComponentDef : ObjectDef
	{

	}
}
