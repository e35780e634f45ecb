/*
 * Lets an effect apply depending on whether the actor's tactical faction uses the def in
 * FactionDef.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ActorIsOfFactionEffectConditionDef : TacActorEffectConditionDef {
		public TacticalFactionDef FactionDef;

		public bool IsOfFaction = true;

        protected override bool ActorChecks(TacticalActorBase actor)
		{
			// Compares the faction's def by reference, so the actor must belong to a faction built
			// from exactly FactionDef.
			return IsOfFaction == (actor.TacticalFaction.TacticalFactionDef == FactionDef);
		}
	}
}
