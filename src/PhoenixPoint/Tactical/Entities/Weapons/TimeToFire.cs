/*
 * Fire on entering or on exiting a state.
 */
namespace PhoenixPoint.Tactical.Entities.Weapons {
   public enum TimeToFire {
      
      EnterState,
      
      ExitState,
   }
}
