/*
 * Target data that adds the kind of result GetDefaultTargets should produce.
 */
using System;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[Serializable]
public class GeoTargetData : TargetData
{
	/// <summary>
	/// Chooses between actors, positions or both in GetDefaultTargets; any other value throws
	/// ArgumentException there.
	/// </summary>
	public TargetResult TargetResult;
}
