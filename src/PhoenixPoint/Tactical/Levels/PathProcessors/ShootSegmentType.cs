/*
 * Shoot segment kinds: stepping out and back on either side, waits for overwatch and return fire,
 * a loop, and an end.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors {
   public enum ShootSegmentType {
      
      None,
      
      StepOutLeft,
      
      StepOutRight,
      
      WaitForOverwatch,
      
      ShootLoop,
      
      WaitForReturnFire,
      
      ShootingEnd,
      
      StepBackLeft,
      
      StepBackRight,
   }
}
