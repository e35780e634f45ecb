/*
 * Passes an actor event only when the actor's contact surface type is found in SurfaceTypes; an
 * empty list skips the lookup and passes every event.
 */
using System;
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "ActorSurfaceEventFilterDef", menuName = "Defs/Events/Actor Surface Filter", order = 215)]
  [DontCreateDefaultDefInstance]
  public class TacActorSurfaceEventFilterDef : BaseEventFilterDef
  {
    public PhysicMaterial[] SurfaceTypes;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      // The cast needs a TacActorEventContext even when SurfaceTypes is empty.
      var actorContext = (TacActorEventContext) context;
      if (this.SurfaceTypes.Length != 0)
      {
        var surfaceType = actorContext.GetSurfaceType();
        if (Array.IndexOf(this.SurfaceTypes, surfaceType) == -1)
          return false;
      }
      return true;
    }
  }
}
