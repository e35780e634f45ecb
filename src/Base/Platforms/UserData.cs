/*
 * Abstract platform user; subclasses supply the name and state, and deliver the display picture
 * through a callback instead of returning it.
 */
using System;
using UnityEngine;

namespace Base.Platforms {
  public abstract class UserData
  {
    public abstract string GetDisplayName();
    public abstract bool IsPersistent();
    public abstract bool IsSignedIn();
    public abstract int GetJoystickIndex();
    public abstract void RequestDisplayPicture(Action<Texture2D> texReceived);
  }
}
