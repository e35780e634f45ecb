/*
 * In a real application, destroys the target actor through the actor spawner and can make the
 * level view wait afterwards. In a simulation, it only sets the predicted receiver's health to its
 * minimum.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Core;
using Base.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class RemoveActorEffect : Effect
	{
		public RemoveActorEffectDef RemoveActorEffectDef
		{
			get
			{
				return this.Def<RemoveActorEffectDef>();
			}
		}

		public override bool IsSimulation(EffectTarget target)
		{
			return target.IsSimulation();
		}

		protected override void OnApply(EffectTarget target)
		{
			// Simulation returns here and leaves the real actor in place.
			if (IsSimulation(target))
			{
				DamageEffect.GetDamageReceiver(target)?.GetHealth().SetToMin();
				return;
			}

            TacticalActorBase tacticalActor = target.GameObject.GetComponent<TacticalActorBase>();
            if (tacticalActor == null)
            {
                return;
            }
            base.OnApply(target);
			ActorSpawner.DestroyActor(tacticalActor);
			// Zero or negative times skip the view wait.
			if (RemoveActorEffectDef.ViewLockTimeSeconds > 0)
			{
				tacticalActor.TacticalLevel.View.WaitForAbilities(TimeUnit.FromSeconds(RemoveActorEffectDef.ViewLockTimeSeconds));
			}
		}
	}
}
