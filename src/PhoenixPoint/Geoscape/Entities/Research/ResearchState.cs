/*
 * Research states in declared order, from Hidden (0) to Completed (3).
 */
namespace PhoenixPoint.Geoscape.Entities.Research {
   public enum ResearchState {
      
      Hidden,
      
      Revealed,
      
      Unlocked,
      
      Completed,
   }
}
