/*
 * Objective states; InProgress is 0, so a default value reads as InProgress.
 */
namespace PhoenixPoint.Tactical.Levels.FactionObjectives {
   public enum FactionObjectiveState {
      
      InProgress,
      
      Achieved,
      
      Failed,
   }
}
