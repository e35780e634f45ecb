/*
 * Mission status; NotRunning is 0 and therefore the default value.
 */
namespace PhoenixPoint.Geoscape.Entities {
   public enum GeoscapeMissionStatus {
      
      NotRunning,
      
      InProgress,
      
      DefendersWon,
      
      AttackersWon,
      
      Terminated,
   }
}
