/*
 * Camera parameter: none or the ability target; None is the default.
 */
namespace PhoenixPoint.Tactical.Cameras {
   public enum CameraAbilityTargetParam {
      
      None,
      
      AbilityTarget,
   }
}
