/*
 * Pose for an activated dummy: idle, shooting or its current pose.
 */
namespace PhoenixPoint.Tactical.Entities {
   public enum TargetDummyActivationPose {
      
      Idle,
      
      Shooting,
      
      Current,
   }
}
