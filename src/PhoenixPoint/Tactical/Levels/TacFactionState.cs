/*
 * Faction state: none, playing, defeated or won; None is the default.
 */
namespace PhoenixPoint.Tactical.Levels {
   public enum TacFactionState {
      
      None,
      
      Playing,
      
      Defeated,
      
      Won,
   }
}
