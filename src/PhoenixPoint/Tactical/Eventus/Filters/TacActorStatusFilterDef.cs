/*
 * Passes an actor event only when the context's actor has a status made from the configured
 * StatusDef; contexts that are not TacActorEventContext never pass.
 */
using Base.Defs;
using Base.Eventus;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacActorStatusFilterDef", menuName = "Defs/Events/Actor Status Filter", order = 200)]
  [DontCreateDefaultDefInstance]
  public class TacActorStatusFilterDef : BaseEventFilterDef
  {
    public StatusDef Status;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      if (!(context is TacActorEventContext actorEventContext))
        return false;
      return actorEventContext.Actor.Status.GetStatus<Status>(this.Status) != null;
    }
  }
}
