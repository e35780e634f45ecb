/*
 * Data asset for the exit-mission ability, naming the evacuated status applied to an actor that
 * leaves through an exit zone.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "ExitMissionAbilityDef", menuName = "Defs/Abilities/Tactical/ExitMission")]
	[DefTarget(typeof(ExitMissionAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class ExitMissionAbilityDef : TacticalAbilityDef
	{
		public EvacuatedStatusDef EvacuatedStatusDef;
	}
}
