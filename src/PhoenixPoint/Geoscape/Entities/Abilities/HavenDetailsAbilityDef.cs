/*
 * Def asset type for HavenDetailsAbility, adding no fields to GeoAbilityDef.
 */
using Base.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "HavenDetailsAbilityDef", menuName = "Defs/Abilities/Geoscape/HavenDetailsAbilityDef")]
public class HavenDetailsAbilityDef : GeoAbilityDef
{
}
