/*
 * Haven stat kinds: Food (0), Deployment (1) and Production (2).
 */
namespace PhoenixPoint.Geoscape.Entities.Sites {
   public enum HavenStatType {
      
      Food,
      
      Deployment,
      
      Production,
   }
}
