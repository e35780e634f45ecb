/*
 * Camera chase choices when selecting an actor; DetermineIfChaseIsNeeded is 0, the default.
 */
namespace PhoenixPoint.Geoscape.View {
   public enum SelectActorCameraChaseMode {
      
      DetermineIfChaseIsNeeded,
      
      DoCameraChase,
      
      DontDoCameraChase,
      
      InstantCameraChase,
   }
}
