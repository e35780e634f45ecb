/*
 * Lets an effect apply only when the actor has, or lacks, an ability with the given def, depending
 * on HasAbility.
 */
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ActorHasAbilityEffectConditionDef : TacActorEffectConditionDef {
		public AbilityDef AbilityDef;

		public bool HasAbility;

		protected override bool ActorChecks(TacticalActorBase actor)
		{
			// The ability lookup returns null when missing, so HasAbility false passes only actors
			// without it.
			return HasAbility == (actor.GetAbilityWithDef<Ability>(AbilityDef) != null);
		}
	}
}
