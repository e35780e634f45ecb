/*
 * Base asset type for geoscape abilities, holding targeting, display and cost data.
 */
using Base.Entities.Abilities;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[SerializeType(InheritCustomCreateFrom = typeof(AbilityDef))]
public class GeoAbilityDef : AbilityDef
{
	/// <summary>
	/// Origin feeds the parameterless target queries; Target is exposed as TargetsTargetData.
	/// </summary>
	public GeoTargetingDataDef TargetingDataDef;

	public ViewElementDef ViewElementDef;

	/// <summary>
	/// Returned by GetResourceCost and used as the default addon cost; subclasses also charge it on
	/// activation.
	/// </summary>
	public ResourcePack Cost;

	public bool Active = true;
}
