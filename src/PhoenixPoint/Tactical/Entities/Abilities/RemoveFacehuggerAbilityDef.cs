/*
 * Empty def asset tied to RemoveFacehuggerAbility; no default instance is created, and every
 * setting comes from TacticalAbilityDef.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[DefTarget(typeof(RemoveFacehuggerAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	[CreateAssetMenu(fileName = "RemoveFacehugger_AbilityDef", menuName = "Defs/Abilities/Tactical/RemoveFacehugger_AbilityDef")]
	[DontCreateDefaultDefInstance]
	public class RemoveFacehuggerAbilityDef : TacticalAbilityDef
	{
	}
}
