/*
 * Def asset type for ExploreSiteAbility, adding no fields to GeoAbilityDef.
 */
using Base.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "ExploreSiteAbilityDef", menuName = "Defs/Abilities/Geoscape/ExploreSiteAbilityDef")]
public class ExploreSiteAbilityDef : GeoAbilityDef
{
}
