/*
 * Darkness objects are either dark volumes or map borders.
 */
namespace PhoenixPoint.Tactical.Levels {
   public enum DarknessObjectType {
      
      DarkVolume,
      
      MapBorder,
   }
}
