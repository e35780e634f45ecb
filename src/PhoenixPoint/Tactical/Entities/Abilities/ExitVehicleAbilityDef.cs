/*
 * Data asset for the exit-vehicle ability; InstantNavigation places the actor at its target
 * without walking it out.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "ExitVehicleAbilityDef", menuName = "Defs/Abilities/Tactical/ExitVehicle")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class ExitVehicleAbilityDef : TacticalAbilityDef
	{
		public bool InstantNavigation;
	}
}
