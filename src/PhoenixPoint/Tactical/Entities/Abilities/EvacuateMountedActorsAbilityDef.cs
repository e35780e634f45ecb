/*
 * Data asset for the vehicle evacuation; it names the exit-mission ability definition that
 * passengers must carry and whose evacuated status the vehicle receives.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "EvacuateMountedActorsAbilityDef", menuName = "Defs/Abilities/Tactical/EvacuateMountedActors")]
    [DefTarget(typeof(EvacuateMountedActorsAbility))]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class EvacuateMountedActorsAbilityDef : TacticalAbilityDef
    {
        public ExitMissionAbilityDef ExitMissionAbility;
    }
}
