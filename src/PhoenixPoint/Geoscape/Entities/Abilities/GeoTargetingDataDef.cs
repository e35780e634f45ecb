/*
 * Asset pairing the origin target data with the target data for a geoscape ability.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "GeoTargetingDataDef", menuName = "Defs/Abilities/Geoscape/GeoTargetingData")]
public class GeoTargetingDataDef : BaseDef
{
	public GeoTargetData Origin;

	public GeoTargetData Target;
}
