/*
 * Which actor a camera parameter uses: none, the source or the target.
 */
namespace PhoenixPoint.Tactical.Cameras {
   public enum CameraActorParam {
      
      None,
      
      SourceActor,
      
      TargetActor,
   }
}
