/*
 * Camera focus: a position, the root aim point or all aim points.
 */
namespace PhoenixPoint.Tactical.Cameras {
   public enum FocusType {
      
      Position,
      
      RootAimPoint,
      
      AllAimPoints,
   }
}
