/*
 * Def asset type for EmergencyRefuelAbility; its inherited Cost is the refuel price.
 */
using Base.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "EmergencyRefuelAbilityDef", menuName = "Defs/Abilities/Geoscape/EmergencyRefuelAbilityDef")]
public class EmergencyRefuelAbilityDef : GeoAbilityDef
{
}
