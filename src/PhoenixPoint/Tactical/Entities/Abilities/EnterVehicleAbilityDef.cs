/*
 * Data asset for the enter-vehicle ability; InstantNavigation skips walking the actor to the mount
 * socket.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "EnterVehicleAbilityDef", menuName = "Defs/Abilities/Tactical/EnterVehicle")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class EnterVehicleAbilityDef : TacticalAbilityDef
	{
		public bool InstantNavigation;
	}
}
