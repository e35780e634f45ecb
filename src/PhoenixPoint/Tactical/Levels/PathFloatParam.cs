/*
 * Named float parameter for a path.
 */
namespace PhoenixPoint.Tactical.Levels {
   public struct PathFloatParam {
      public string Name;
      public float Value;
   }
}
