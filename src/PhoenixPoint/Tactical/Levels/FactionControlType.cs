/*
 * Faction control: human or AI; Human is 0, the default.
 */
namespace PhoenixPoint.Tactical.Levels {
   public enum FactionControlType {
      
      Human,
      
      AI,
   }
}
