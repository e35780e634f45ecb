/*
 * Tactical event target: the source actor or the target actor.
 */
namespace PhoenixPoint.Tactical.Eventus {
   public enum TacticalEventTarget {
      
      SourceActor,
      
      TargetActor,
   }
}
