/*
 * Shooting states: prepare, start, stopped and unprepared; PrepareShoot is the default.
 */
namespace PhoenixPoint.Tactical.Entities.Weapons {
   public enum ShootState {
      
      PrepareShoot,
      
      StartShoot,
      
      StoppedShoot,
      
      UnpreparedShoot,
   }
}
