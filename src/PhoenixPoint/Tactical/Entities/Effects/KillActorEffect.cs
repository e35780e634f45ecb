/*
 * Kills the target actor. A simulated application only sets the predicted damage receiver's health
 * to its minimum. A real application adds the def's tags, sets the actor's health to its minimum
 * and can make the level view wait for a configured time.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Core;
using System.Collections.Generic;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class KillActorEffect : Effect
	{
		public KillActorEffectDef KillActorEffectDef
		{
			get
			{
				return this.Def<KillActorEffectDef>();
			}
		}

		public override bool IsSimulation(EffectTarget target)
		{
			return target.IsSimulation();
		}

		protected override void OnApply(EffectTarget target)
		{
			// Simulation returns here, before any tags or view wait touch the real actor.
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
			tacticalActor.GameTags.AddRange(KillActorEffectDef.AddTags);
			tacticalActor.Health.SetToMin();
			// Zero or negative times skip the view wait.
			if (KillActorEffectDef.ViewLockTimeSeconds > 0)
			{
				tacticalActor.TacticalLevel.View.WaitForAbilities(TimeUnit.FromSeconds(KillActorEffectDef.ViewLockTimeSeconds));
			}
		}
	}
}
