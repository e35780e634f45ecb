/*
 * Restarts the abilities of a tactical actor. It prefers the source actor from the target's param
 * and falls back to the actor on the target's game object; nothing happens when neither is a
 * TacticalActor.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
	[CreateAssetMenu(fileName = "RestartAbilitiesEffectDef", menuName = "Defs/Effects/RestartAbilitiesEffectDef")]
	public class RestartAbilitiesEffectDef : EffectDef
	{
	}

	public class RestartAbilitiesEffect : Effect
	{
		protected override void OnApply(EffectTarget target)
		{
			base.OnApply(target);
			TacticalActor tacticalActor = (target.Param.GetSourceTacticalActorBase() as TacticalActor)
			                           ?? target.GameObject.transform.GetActorFromTransform<TacticalActor>();
			if (tacticalActor != null)
			{
				tacticalActor.RestartAbilities();
			}
		}
	}
}
