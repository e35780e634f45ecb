/*
 * Checks both sides of an actor-to-actor event. SourceActorFilters run on a copy of the context
 * with the actors swapped, so they see the sender as Actor; TargetActorFilters then run on the
 * original context. Any failing filter rejects the event, and empty arrays pass.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacActorsInteractingEventFilterDef", menuName = "Defs/Events/Actors Interacting Filter", order = 210)]
  [DontCreateDefaultDefInstance]
  public class TacActorsInteractingEventFilterDef : BaseEventFilterDef
  {
    public BaseEventFilterDef[] SourceActorFilters;
    public BaseEventFilterDef[] TargetActorFilters;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      var actorContext = (TacActorEventContext) context;
      // The Sender must be a TacticalActor for this cast to succeed.
      var sourceContext = new TacActorEventContext(actorContext.Actor, (TacticalActor) actorContext.Sender, actorContext.TargetTransform, actorContext.AbilityTarget);
      var sourceActorFilters = this.SourceActorFilters;
      for (int index = 0; index < sourceActorFilters.Length; ++index)
      {
        if (!sourceActorFilters[index].ShouldPlayEvent(sourceContext))
          return false;
      }
      var targetActorFilters = this.TargetActorFilters;
      for (int index = 0; index < targetActorFilters.Length; ++index)
      {
        if (!targetActorFilters[index].ShouldPlayEvent(actorContext))
          return false;
      }
      return true;
    }
  }
}
