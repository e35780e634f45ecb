/*
 * Lets an effect apply depending on whether any living actor in the target actor's own faction
 * carries the listed tags.
 */
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions {
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class FactionHasActorWithTagEffectConditionDef : TacActorEffectConditionDef {
		public GameTagDef[] GameTags;

		public bool NeedsAllTags;

		public bool HasActor = true;

        protected override bool ActorChecks(TacticalActorBase actor)
		{
			// The target actor itself counts, and NeedsAllTags selects between matching every tag
			// or any one.
			if (actor.TacticalFaction.Actors.Any((TacticalActorBase a) => a.IsAlive && a.HasGameTags(GameTags, NeedsAllTags)))
			{
				return HasActor;
			}
			return !HasActor;
		}
	}
}
