/*
 * Mount segment phases: none, start, loop, stop and idle.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors {
   public enum MountSegmentType {
      
      None,
      
      Start,
      
      Loop,
      
      Stop,
      
      Idle,
   }
}
