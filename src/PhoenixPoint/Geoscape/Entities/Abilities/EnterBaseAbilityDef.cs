/*
 * Def asset type for EnterBaseAbility, adding no fields to GeoAbilityDef.
 */
using Base.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "EnterBaseAbilityDef", menuName = "Defs/Abilities/Geoscape/EnterBaseAbilityDef")]
public class EnterBaseAbilityDef : GeoAbilityDef
{
}
