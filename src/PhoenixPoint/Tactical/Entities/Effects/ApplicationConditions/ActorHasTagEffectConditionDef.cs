/*
 * Lets an effect apply depending on whether the actor carries GameTag, matched against HasTag.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ActorHasTagEffectConditionDef : TacActorEffectConditionDef {
		public GameTagDef GameTag;

		/// <summary>
		/// Defaults to true, so by default the tag is required; false requires it to be absent.
		/// </summary>
		public bool HasTag = true;

        protected override bool ActorChecks(TacticalActorBase actor)
		{
			return HasTag == actor.HasGameTag(GameTag);
		}
	}
}
