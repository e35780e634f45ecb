/*
 * Data asset for the end-turn ability, adding no fields beyond the inherited tactical ability
 * definition.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "EndTurnAbilityDef", menuName = "Defs/Abilities/Tactical/EndTurn")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class EndTurnAbilityDef : TacticalAbilityDef
	{
	}
}
