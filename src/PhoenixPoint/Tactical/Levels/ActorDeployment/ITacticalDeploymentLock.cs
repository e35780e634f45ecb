/*
 * Lock that reports whether deployment is locked and raises an event when that changes.
 */
using System;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment {
   public interface ITacticalDeploymentLock {

      bool IsLocked();
      event Action LockChanged;
   }
}
