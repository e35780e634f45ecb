/*
 * Data asset for the item-drop ability; it adds no fields to the tactical ability definition it
 * inherits.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "DropItemAbilityDef", menuName = "Defs/Abilities/Tactical/DropItemAbility")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class DropItemAbilityDef : TacticalAbilityDef
	{
	}
}
