/*
 * Visibility scope: the whole faction or the actor itself; Faction is the default.
 */
namespace PhoenixPoint.Tactical.AI.Considerations {
   public enum VisibilityType {
      
      Faction,
      
      Self,
   }
}
