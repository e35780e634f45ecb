/*
 * Def asset type for EditRosterAbility, adding no fields to GeoAbilityDef.
 */
using Base.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "EditRosterAbilityDef", menuName = "Defs/Abilities/Geoscape/EditRosterAbilityDef")]
public class EditRosterAbilityDef : GeoAbilityDef
{
}
