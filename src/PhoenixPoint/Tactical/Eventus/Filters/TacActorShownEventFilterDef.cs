/*
 * Passes an actor event only when the context's actor is revealed to the viewer; the context must
 * be a TacActorEventContext.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "ActorShownEventFilterDef", menuName = "Defs/Events/Actor Shown Filter", order = 220)]
  [DontCreateDefaultDefInstance]
  public class TacActorShownEventFilterDef : BaseEventFilterDef
  {
    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      return (context as TacActorEventContext).Actor.IsRevealedToViewer;
    }
  }
}
