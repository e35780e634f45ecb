/*
 * Drop segment kinds: none, step or jump then drop, loop, and stop.
 */
namespace PhoenixPoint.Tactical.Levels.PathProcessors {
   public enum DropSegmentType {
      
      None,
      
      StepThenDrop,
      
      DropLoop,
      
      JumpOverThenDrop,
      
      DropStop,
   }
}
