/*
 * Six directions: below, above, left, right, front and back.
 */
namespace PhoenixPoint.Tactical.Levels.Destruction {
   public enum Cardinals {
      
      Below,
      
      Above,
      
      Left,
      
      Right,
      
      Front,
      
      Back,
   }
}
