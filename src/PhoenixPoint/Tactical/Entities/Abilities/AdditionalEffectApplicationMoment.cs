/*
 * When an additional effect applies relative to a shot; BeforeShot is the default.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum AdditionalEffectApplicationMoment {
      
      BeforeShot,
      
      ShootShotEvent,
      
      AfterShot,
      
      BeforeAndAfterShot,
   }
}
