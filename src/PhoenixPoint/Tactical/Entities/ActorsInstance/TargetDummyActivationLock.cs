/*
 * Disposable handle for a CharacterTargetDummy; disposing it passes this handle to the dummy's
 * ReleaseActivationLock, so a using block scopes the lock.
 */
using System;

namespace PhoenixPoint.Tactical.Entities.ActorsInstance {
  public struct TargetDummyActivationLock : IDisposable {
    public CharacterTargetDummy Dummy { get; }

    internal TargetDummyActivationLock(CharacterTargetDummy dummy) {
      Dummy = dummy;
    }

    public void Dispose() {
      Dummy.ReleaseActivationLock(this);
    }
  }
}
