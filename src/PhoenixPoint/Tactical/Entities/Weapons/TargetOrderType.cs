/*
 * Targets are handled in a fixed or a random order.
 */
namespace PhoenixPoint.Tactical.Entities.Weapons {
   public enum TargetOrderType {
      
      FixedOrder,
      
      RandomOrder,
   }
}
