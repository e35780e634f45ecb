/*
 * Named integer parameter for a path.
 */
namespace PhoenixPoint.Tactical.Levels {
   public struct PathIntParam {
      public string Name;
      public int Value;
   }
}
