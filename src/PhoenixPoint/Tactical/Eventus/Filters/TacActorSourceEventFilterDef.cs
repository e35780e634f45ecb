/*
 * Runs its nested filters against the event's sender rather than its target, by building a context
 * with the two actors swapped. Every nested filter must pass, and an empty list passes.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacActorSourceEventFilterDef", menuName = "Defs/Events/Actor Source Filter", order = 210)]
  [DontCreateDefaultDefInstance]
  public class TacActorSourceEventFilterDef : BaseEventFilterDef
  {
    public BaseEventFilterDef[] SourceActorFilters;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      var actorContext = (TacActorEventContext) context;
      // The Sender must be a TacticalActor for this cast; the new context's Actor is the original
      // sender.
      var sourceContext = new TacActorEventContext(actorContext.Actor, (TacticalActor) actorContext.Sender, actorContext.TargetTransform, actorContext.AbilityTarget);
      foreach (var sourceActorFilter in this.SourceActorFilters)
      {
        if (!sourceActorFilter.ShouldPlayEvent(sourceContext))
          return false;
      }
      return true;
    }
  }
}
