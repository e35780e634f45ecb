/*
 * Thickness kinds; Ignored is 0, then Thin (1) to Awesome (4).
 */
namespace PhoenixPoint.Tactical.Levels.Destruction {
   public enum ThicknessMatch {
      
      Ignored = 0,
      
      Thin,
      
      Medium,
      
      Thick,
      
      Awesome,
   }
}
