/*
 * Base for condition defs that test a single tactical actor: both ConditionMet overloads resolve a
 * TacticalActorBase and hand it to the subclass's ActorChecks.
 */
using Base.Entities;
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    public abstract class TacActorEffectConditionDef : EffectConditionDef {
		protected abstract bool ActorChecks(TacticalActorBase actor);

		public override bool ConditionMet(EffectTarget target)
		{
			// The actor is found from the target object's transform, and a target with no tactical
			// actor fails the condition.
			TacticalActorBase actorFromTransform = TacUtil.GetActorFromTransform<TacticalActorBase>(target.GameObject.transform);
			if (actorFromTransform == null)
			{
				return false;
			}
			return ActorChecks(actorFromTransform);
		}

        public override bool ConditionMet(ActorComponent actorComponent) {
			// A component that is not a TacticalActorBase fails rather than throwing.
			return actorComponent is TacticalActorBase && (TacticalActorBase)actorComponent != null && ActorChecks((TacticalActorBase)actorComponent);
		}
	}
}
