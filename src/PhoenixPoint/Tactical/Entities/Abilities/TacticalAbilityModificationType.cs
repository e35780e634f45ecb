/*
 * How an ability value is modified: none, set, add or multiply.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum TacticalAbilityModificationType {
      None,
      Set,
      Add,
      Multiply,
   }
}
