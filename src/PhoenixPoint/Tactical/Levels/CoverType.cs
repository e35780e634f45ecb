/*
 * Cover levels: None (0), Low (1) and High (2).
 */
namespace PhoenixPoint.Tactical.Levels {
   public enum CoverType {
      
      None,
      
      Low,
      
      High,
   }
}
