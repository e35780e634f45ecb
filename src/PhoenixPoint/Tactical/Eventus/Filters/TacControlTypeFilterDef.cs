/*
 * Passes an actor event only when the actor's faction has the configured FactionControlType; other
 * context types never pass.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacControlTypeFilterDef", menuName = "Defs/Events/Control Type Filter", order = 200)]
  [DontCreateDefaultDefInstance]
  public class TacControlTypeFilterDef : BaseEventFilterDef
  {
    public FactionControlType ControlType;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      return context is TacActorEventContext actorEventContext && actorEventContext.Actor.TacticalFaction.ControlType == this.ControlType;
    }
  }
}
