/*
 * Camera filter match source: the actor itself or its target.
 */
namespace PhoenixPoint.Tactical.Cameras.Filters {
   public enum ActorMatchSource {
      
      Actor,
      
      Target,
   }
}
