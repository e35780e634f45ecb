/*
 * Lets an effect apply depending on whether the actor is currently moving along a path.
 */
using Base.Defs;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ActorIsNavigatingEffectConditionDef : TacActorEffectConditionDef {
		public bool IsNavigating = true;

        protected override bool ActorChecks(TacticalActorBase actor)
		{
			// An actor with no navigation component counts as not navigating.
			return IsNavigating == (actor.NavigationComponent != null && actor.NavigationComponent.IsNavigating);
		}
	}
}
