/*
 * Names the actor def whose members of the source's faction take part in the mass shot; matching
 * is by exact reference.
 */
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "MassShootTargetActorEffectDef", menuName = "Defs/Effects/MassShootTargetActorEffect")]
	public class MassShootTargetActorEffectDef : EffectDef
	{
		[Tooltip("Actors types that will shoot at the target")]
		public TacticalActorBaseDef ShootersActorDef;
	}
}
