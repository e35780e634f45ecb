/*
 * Attack kinds, Regular (0) through ZoneControl (6); Regular is the default.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum AttackType {
      
      Regular,
      
      ReturnFire,
      
      Overwatch,
      
      RageBurst,
      
      Accurate,
      
      Synced,
      
      ZoneControl,
   }
}
