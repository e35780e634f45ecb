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
      var context1 = (TacActorEventContext) context;
      // Same role swap as the interacting filter: the sender is judged as the actor. An empty list
      // always passes.
      var context2 = new TacActorEventContext(context1.Actor, (TacticalActor) context1.Sender, context1.TargetTransform, context1.AbilityTarget);
      foreach (var sourceActorFilter in this.SourceActorFilters)
      {
        if (!sourceActorFilter.ShouldPlayEvent(context2))
          return false;
      }
      return true;
    }
  }
}
