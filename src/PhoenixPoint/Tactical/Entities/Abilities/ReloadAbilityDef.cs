/*
 * Def asset for ReloadAbility; FullyReload chooses whether ReloadCrt keeps loading clips until the
 * weapon is full or loads just one.
 */
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "ReloadAbilityDef", menuName = "Defs/Abilities/Tactical/Reload")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class ReloadAbilityDef : TacticalAbilityDef
	{
		[Space]
		[Tooltip("If true, it will use as many clips as need to fully reload, if the clips are half full")]
		public bool FullyReload = true;
	}
}
