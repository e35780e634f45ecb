/*
 * Passes an actor event only while the context's actor reports no executing ability; the context
 * is cast directly, so it must be a TacActorEventContext.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacActorIdleEventFilterDef", menuName = "Defs/Events/Actor Idle Filter", order = 220)]
  [DontCreateDefaultDefInstance]
  public class TacActorIdleEventFilterDef : BaseEventFilterDef
  {
    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      return !((TacActorEventContext) context).Actor.HasExecutingAbility(null, false);
    }
  }
}
