/*
 * Combination rule for requirement groups; ALL is 0, so it is the default.
 */
namespace PhoenixPoint.Geoscape.Entities.Research {
   public enum ResearchContainerOperation {
      
      ALL,
      
      ANY,
      
      NONE,
   }
}
