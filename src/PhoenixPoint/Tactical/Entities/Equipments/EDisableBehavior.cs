/*
 * Behavior on disable: Remain (0), Drop (1) or Dissappear (2).
 */
namespace PhoenixPoint.Tactical.Entities.Equipments {
   public enum EDisableBehavior {
      
      Remain,
      
      Drop,
      
      Dissappear,
   }
}
