/*
 * When a model is visible; VisibleWhenActive is 0 and the default.
 */
namespace PhoenixPoint.Tactical.Entities.Equipments {
   public enum ModelVisibilityType {
      
      VisibleWhenActive,
      
      VisibleWhenSelected,
      
      VisibleAlways,
      
      NotVisible,
   }
}
