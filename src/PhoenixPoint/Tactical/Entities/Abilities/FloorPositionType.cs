/*
 * Floor filter: all floors or only the floors the actor can walk on.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum FloorPositionType {
      
      AllFloors,
      
      ActorWalkableFloors,
   }
}
