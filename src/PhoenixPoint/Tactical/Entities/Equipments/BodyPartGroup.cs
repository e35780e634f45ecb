/*
 * Body part grouping: none, upper or lower; None is the default.
 */
namespace PhoenixPoint.Tactical.Entities.Equipments {
   public enum BodyPartGroup {
      
      None,
      
      Upper,
      
      Lower,
   }
}
