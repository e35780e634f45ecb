/*
 * Material kinds for matching; Ignored is 0, and the rest count up to Fallback = 12.
 */
namespace PhoenixPoint.Tactical.Levels.Destruction {
   public enum MaterialMatch {
      
      Ignored = 0,
      
      Concrete,
      
      Catwalk,
      
      Glass,
      
      Metal,
      
      MetalContainer,
      
      Organic,
      
      Rock,
      
      Tree,
      
      Wood,
      
      Laminated,
      
      Gravel,
      
      Fallback,
   }
}
