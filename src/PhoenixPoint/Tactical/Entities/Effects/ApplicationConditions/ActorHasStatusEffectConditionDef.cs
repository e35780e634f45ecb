/*
 * Lets an effect apply depending on whether the actor carries a status of StatusDef, compared
 * against HasStatus.
 */
using Base.Defs;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ActorHasStatusEffectConditionDef : TacActorEffectConditionDef {
		public StatusDef StatusDef;

		public bool HasStatus = true;

        protected override bool ActorChecks(TacticalActorBase actor)
		{
			// An actor without a status component fails the condition whatever HasStatus is, even
			// when HasStatus is false.
			if (actor.Status == null)
			{
				return false;
			}
			return HasStatus == actor.Status.HasStatus(StatusDef);
		}
	}
}
