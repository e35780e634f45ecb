/*
 * Event context that pairs a sender with a faction definition, for filters that match on faction.
 */
using Base.Eventus;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Tactical.Eventus.Contexts
{
  public class TacFactionEventContext : BaseEventContext
  {
    public TacFactionEventContext(object sender, TacticalFactionDef factionDef)
    {
      this.Sender = sender;
      this.FactionDef = factionDef;
    }
    
    public override object Sender { get; }

    public TacticalFactionDef FactionDef;
  }
}
