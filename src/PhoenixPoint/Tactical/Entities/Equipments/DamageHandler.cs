/*
 * What takes damage: the attached item, its parent item or the slot.
 */
namespace PhoenixPoint.Tactical.Entities.Equipments {
   public enum DamageHandler {
      
      AttachedItem,
      
      ParentItem,
      
      Slot,
   }
}
