/*
 * Aim segment kinds: none, aim start and loop, and left or right peek-out start and loop.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors {
   public enum AimSegmentType {
      
      None,
      
      AimStart,
      
      AimLoop,
      
      PeekOutLeftStart,
      
      PeekOutRightStart,
      
      PeekOutLeftLoop,
      
      PeekOutRightLoop,
   }
}
