/*
 * Defines an asset type and a vehicle move ability that adds no behaviour of its own beyond
 * reporting that it never has valid targets.
 */
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities
{
    [CreateAssetMenu(fileName = "MoveVehicleAbilityDef", menuName = "Defs/Abilities/Geoscape/MoveVehicleAbilityDef")]
    public class MoveVehicleAbilityDef : GeoAbilityDef
    {
    }

    public class MoveVehicleAbility : GeoAbility
    {
        public MoveVehicleAbilityDef MoveVehicleAbilityDef => (MoveVehicleAbilityDef) BaseDef;

        public override bool HasValidTargets => false;
    }
}
