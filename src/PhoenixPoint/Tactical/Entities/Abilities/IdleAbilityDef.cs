/*
 * Configures IdleAbility; FaceClosestTarget lets actors that don't use covers still turn toward a
 * pose's look-at target.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "IdleAbilityDef", menuName = "Defs/Abilities/Tactical/Idle")]
	[DefTarget(typeof(IdleAbility))]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class IdleAbilityDef : TacticalAbilityDef
	{
		public bool FaceClosestTarget = false;
	}
}
