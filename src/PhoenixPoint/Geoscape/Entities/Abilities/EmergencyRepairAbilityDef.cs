/*
 * Settings for EmergencyRepairAbility: the maintenance share the vehicle is restored to and how
 * long the repair takes.
 */
using Base.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "EmergencyRepairAbilityDef", menuName = "Defs/Abilities/Geoscape/EmergencyRepairAbilityDef")]
public class EmergencyRepairAbilityDef : GeoAbilityDef
{
	[Tooltip("Amount of maintenance points % the vehicle will have after an emergency repair")]
	[Range(0f, 100f)]
	public float AfterRepairMPointsPerc = 50f;

	/// <summary>
	/// Whole hours passed to TimeUnit.FromHours when the repair is scheduled; the default is 1.
	/// </summary>
	public int TimeInHours = 1;
}
