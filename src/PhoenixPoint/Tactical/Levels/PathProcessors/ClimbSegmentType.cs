/*
 * Climb segment kinds: none; start, loop and stop phases for climbing up, climbing down and jet
 * jumps; plus a floor jump up.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors {
   public enum ClimbSegmentType {
      
      None,
      
      ClimbUpStart,
      
      ClimbUpLoop,
      
      ClimbUpStop,
      
      ClimbDownStart,
      
      ClimbDownLoop,
      
      ClimbDownStop,
      
      JumpUpFloor,
      
      JetJumpStart,
      
      JetJumpLoop,
      
      JetJumpStop,
   }
}
