/*
 * Matches the faction behind an event against the Factions list; the faction is taken from a
 * TacFactionEventContext's FactionDef or from a TacActorEventContext's actor. An empty list passes
 * every event.
 */
using System.Linq;
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "FactionEventFilterDef", menuName = "Defs/Events/Faction Filter", order = 200)]
  [DontCreateDefaultDefInstance]
  public class TacFactionEventFilterDef : BaseEventFilterDef
  {
    public TacticalFactionDef[] Factions;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      TacticalFactionDef f = null;
      if (context is TacFactionEventContext factionEventContext)
        f = factionEventContext.FactionDef;
      if (context is TacActorEventContext actorEventContext)
        f = actorEventContext.Actor.TacticalFaction.TacticalFactionDef;
      // Other context types leave f null; entries are compared with Unity object equality.
      return this.Factions.Length == 0 || this.Factions.Any(fd => (Object) fd == (Object) f);
    }
  }
}
