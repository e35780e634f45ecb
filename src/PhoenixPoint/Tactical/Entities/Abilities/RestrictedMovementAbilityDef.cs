/*
 * Empty def asset tied to RestrictedMovementAbility; every setting comes from TacticalAbilityDef,
 * and it can be created from the editor menu.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	[DefTarget(typeof(RestrictedMovementAbility))]
	[CreateAssetMenu(fileName = "RestrictedMovementAbilityDef", menuName = "Defs/Abilities/Tactical/RestrictedMovement")]
	public class RestrictedMovementAbilityDef : TacticalAbilityDef
	{
	}
}
