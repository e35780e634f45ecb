/*
 * Reasons a character can die; DiedOnMission is 0 and the default.
 */
namespace PhoenixPoint.Geoscape.Levels {
   public enum CharacterDeathReason {
      
      DiedOnMission,
      
      Starvation,
      
      Cheat,
   }
}
