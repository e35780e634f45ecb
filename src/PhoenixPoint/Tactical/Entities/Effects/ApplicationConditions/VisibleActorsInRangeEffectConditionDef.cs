/*
 * Decides whether an effect may apply from what surrounds the actor. It collects every
 * TacticalActor on the map whose faction has the configured relation to the actor's faction and
 * lies within the targeting origin's range. It then asks whether any of them has the configured
 * shown mode. The condition holds when that answer equals ActorsInRange.
 */
using System;
using System.Linq;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Tactical.Entities.Effects.ApplicationConditions
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacActorEffectConditionDef))]
    public class VisibleActorsInRangeEffectConditionDef : TacActorEffectConditionDef
    {
        public TacticalTargetingDataDef TargetingData;

        public FactionRelation Relation;

        public KnownState ShownMode;

        public bool ActorsInRange;

        protected override bool ActorChecks(TacticalActorBase actor)
        {
            float range = TargetingData.Origin.Range;
            // Distance is the straight 3D gap between positions, and the actor itself is not
            // excluded. With ActorsInRange false, the condition passes only when no matching actor
            // is found.
            return (from x in actor.Map.GetActors<TacticalActor>()
                where actor.TacticalFaction.GetRelationTo(x.TacticalFaction) == Relation && Utl.LesserThanOrEqualTo((actor.Pos - x.Pos).magnitude, range)
                select x).Any((TacticalActor x) => x.TacticalActorViewBase.ShownMode == ShownMode) == ActorsInRange;
        }
    }
}
