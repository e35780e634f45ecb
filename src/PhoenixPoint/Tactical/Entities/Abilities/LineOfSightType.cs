/*
 * Line of sight requirement: ignore, in sight or not in sight.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum LineOfSightType {
      
      Ignore,
      
      InSight,
      
      NotInSight,
   }
}
