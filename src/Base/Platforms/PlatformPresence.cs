using System;
using System.Collections.Generic;
using Base.Core;
using Base.Utils;
using Base.Defs;
using UnityEngine;

namespace Base.Platforms
{
    /// <summary>
    ///     Handles all platform-specific tasks related to displaying presence info (eg. "In game" / "In main menu").
    /// </summary>
    public abstract class PlatformPresence
    {
        public Platform Platform;
        public virtual void Init()
        {
            Platform = GameUtl.GameComponent<PlatformComponent>().Platform;
        }

        public abstract void SetUserPresence(UserData user, PresenceTextDef presenceDef, Action<bool> onPresenceSet);

        /// <summary>
        /// Wraps the callback form so it can be awaited inside a Timing coroutine, with the result
        /// landing in success.
        /// </summary>
        public IEnumerator<NextUpdate> SetUserPresenceCrt(UserData user, PresenceTextDef presenceDef, ByRef<bool> success)
        {
            return Platform.WaitCallbackCrt(cb => SetUserPresence(user, presenceDef, cb), success);
        }
    }
}
