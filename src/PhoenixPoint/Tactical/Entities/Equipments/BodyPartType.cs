/*
 * Body part kinds, StandardBodyPart (0) through CombinationHolder (4).
 */
namespace PhoenixPoint.Tactical.Entities.Equipments {
   public enum BodyPartType {
      
      StandardBodyPart,
      
      ArmourPiece,
      
      Critical,
      
      Accessory,
      
      CombinationHolder,
   }
}
