/*
 * Abstract platform input layer that resolves joysticks by index and links each joystick to the
 * user whose joystick index matches. It also offers an on-screen keyboard, whose callback form a
 * coroutine wrapper waits on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Utils;
using Base.Defs;
using UnityEngine;

namespace Base.Platforms
{
    public abstract class PlatformInput
    {
        public abstract class Joystick
        {
            public PlatformInput PlatformInput { get; private set; }
            /// <summary>
            /// Valid indices are 1 through 8 inclusive; 0 or 9 makes a joystick invalid unless a
            /// subclass overrides this.
            /// </summary>
            public virtual bool IsValid { get { return JoystickIndex >= 1 && JoystickIndex <= 8; } }
            public abstract int JoystickIndex { get; }

            protected Joystick(PlatformInput platformInput)
            {
                this.PlatformInput = platformInput;
            }

            public virtual UserData GetAssociatedUser()
            {
                // Returns null when no user from Platform.GetUsers has this joystick's index; Init
                // must have set Platform first.
                return PlatformInput.Platform.GetUsers().FirstOrDefault(u => u.GetJoystickIndex() == JoystickIndex);
            }

            public virtual bool RemapToJoystickIndex(int newJoystickIndex)
            {
                return false;
            }
        }
        public Platform Platform { get; protected set; }
        public abstract Joystick GetJoystick(int joystickIndex);
        public virtual Joystick GetJoystickInteracted() { return null; }
        public virtual void Init()
        {
            Platform = GameUtl.GameComponent<PlatformComponent>().Platform;
        }

        public virtual void ShowOnscreenKeyboard(string defaultText, string title, string message, Action<string> onInputAvailable)
        {
            // Default for platforms without an on-screen keyboard: the callback gets null at once,
            // so callers must treat null as no input.
            onInputAvailable(null);
        }

        public IEnumerator<NextUpdate> ShowOnscreenKeyboard(string defaultText, string title, string message, ByRef<string> input)
        {
            return Platform.WaitCallbackCrt(cb => ShowOnscreenKeyboard(defaultText, title, message, cb), input);
        }
    }
}
