/*
 * Knowledge levels 1, 16 and 256; no member is 0, the default value.
 */
namespace PhoenixPoint.Tactical.Levels {
   public enum KnownState {
      
      Hidden = 1,
      
      Located = 16,
      
      Revealed = 256,
   }
}
