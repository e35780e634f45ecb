using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Utils;
using UnityEngine;

namespace Base.Platforms
{
    /// <summary>
    /// The services of the platform the game runs on: its data store, entitlements, input, presence,
    /// and the current user with the joystick that user plays with. The base keeps the current user
    /// locally and has no users of its own; a platform with a user service overrides it.
    /// </summary>
    public abstract class Platform
    {
        /// <summary>
        /// Order matters: the level is used as an index into the graphics presets.
        /// </summary>
        public enum GpuLevel
        {
            Low,
            Medium,
            High,
            VeryHigh,
            Ultra
        }

        public class UserJoystickPair
        {
            public UserData User;
            public PlatformInput.Joystick Joystick;

            public UserJoystickPair(UserData user, PlatformInput.Joystick joystick)
            {
                User = user;
                Joystick = joystick;
            }
        }

        public delegate IEnumerator<NextUpdate> UserChangingHandler(UserJoystickPair newUserJoystick, UserJoystickPair prevUserJoystick);
        public delegate void UserJoystickPairInvalidatedHandler(UserJoystickPair userJoystick);
        public delegate void JoystickConnectionChangedHandler(PlatformInput.Joystick joystick, bool connected);

        private readonly List<KeyValuePair<int, UserChangingHandler>> _userChangingHandlers = new List<KeyValuePair<int, UserChangingHandler>>();
        private readonly List<KeyValuePair<int, UserJoystickPairInvalidatedHandler>> _invalidatedHandlers = new List<KeyValuePair<int, UserJoystickPairInvalidatedHandler>>();
        private readonly List<KeyValuePair<int, JoystickConnectionChangedHandler>> _joystickConnectionHandlers = new List<KeyValuePair<int, JoystickConnectionChangedHandler>>();
        private UserJoystickPair _currentUserJoystick;
        private int _criticalOperations;

        public abstract string Name { get; }

        public Timing Timing => GameUtl.Game().GetComponent<TimeSource>().Timing;

        /// <summary>
        /// True while a save or another operation that must not be interrupted is running.
        /// </summary>
        public bool InCriticalOperation => _criticalOperations > 0;

        public virtual void Init() { }

        public virtual void Done() { }

        public abstract PlatformData GetPlatformData();

        public virtual PlatformEntitlement GetPlatformEntitlement() { return null; }

        public virtual PlatformInput GetPlatformInput() { return null; }

        public virtual PlatformPresence GetPlatformPresence() { return null; }

        public virtual bool RequireUserManagement() { return false; }

        public virtual bool CanExitApplication() { return true; }

        public virtual IEnumerable<UserData> GetUsers() { return Enumerable.Empty<UserData>(); }

        public virtual GpuLevel ClassifyGpu() { return ClassifyGpuWindowsHelper(); }

        public virtual void SystemErrorBox(string title, string body)
        {
            Debug.LogError(title + ": " + body);
        }

        /// <summary>
        /// Without a user service, the user already tied to the joystick is the one signed in.
        /// </summary>
        public virtual void RequestSignIn(PlatformInput.Joystick joystick, Action<UserData> onComplete)
        {
            onComplete(joystick?.GetAssociatedUser());
        }

        protected void Abort()
        {
            Application.Quit();
        }

        public void CriticalOperation(bool start)
        {
            _criticalOperations += start ? 1 : -1;
        }

        /// <summary>
        /// Runs an operation that reports through a callback and waits until it has, then puts
        /// the reported value into the result.
        /// </summary>
        public static IEnumerator<NextUpdate> WaitCallbackCrt<T>(Action<Action<T>> operation, ByRef<T> result)
        {
            bool done = false;
            operation(value => {
                if (result != null) {
                    result.Value = value;
                }
                done = true;
            });
            while (!done) {
                yield return NextUpdate.NextFrame;
            }
        }

        public UserJoystickPair GetCurrentUserJoystick()
        {
            return _currentUserJoystick;
        }

        public void SetCurrentUserJoystick(UserData user, PlatformInput.Joystick joystick)
        {
            Timing.Start(SetCurrentUserJoystickCrt(user, joystick));
        }

        /// <summary>
        /// Makes the pair current and runs the handlers of the change one after another, the
        /// highest priority first. With no user the current user is signed out.
        /// </summary>
        public IEnumerator<NextUpdate> SetCurrentUserJoystickCrt(UserData user = null, PlatformInput.Joystick joystick = null)
        {
            UserJoystickPair prev = _currentUserJoystick;
            _currentUserJoystick = user != null ? new UserJoystickPair(user, joystick) : null;
            foreach (UserChangingHandler handler in ByPriority(_userChangingHandlers)) {
                yield return Timing.Current.Call(handler(_currentUserJoystick, prev));
            }
        }

        /// <summary>
        /// Tells the handlers that the current pair no longer holds, e.g. its joystick is gone.
        /// </summary>
        protected void InvalidateCurrentUserJoystick()
        {
            if (_currentUserJoystick == null) {
                return;
            }
            foreach (UserJoystickPairInvalidatedHandler handler in ByPriority(_invalidatedHandlers)) {
                handler(_currentUserJoystick);
            }
        }

        protected void RaiseJoystickConnectionChanged(PlatformInput.Joystick joystick, bool connected)
        {
            foreach (JoystickConnectionChangedHandler handler in ByPriority(_joystickConnectionHandlers)) {
                handler(joystick, connected);
            }
        }

        public void AddCurrentUserChangingHandler(UserChangingHandler handler, int priority)
        {
            Add(_userChangingHandlers, handler, priority);
        }

        public void RemoveCurrentUserChangingHandler(UserChangingHandler handler)
        {
            _userChangingHandlers.RemoveAll(p => p.Value == handler);
        }

        public void AddUserJoystickPairInvalidatedHandler(UserJoystickPairInvalidatedHandler handler, int priority)
        {
            Add(_invalidatedHandlers, handler, priority);
        }

        public void AddJoystickConnectionChangedHandler(JoystickConnectionChangedHandler handler, int priority)
        {
            Add(_joystickConnectionHandlers, handler, priority);
        }

        public void RemoveJoystickConnectionChanged(JoystickConnectionChangedHandler handler)
        {
            _joystickConnectionHandlers.RemoveAll(p => p.Value == handler);
        }

        private static void Add<T>(List<KeyValuePair<int, T>> handlers, T handler, int priority)
        {
            if (handler != null && !handlers.Any(p => Equals(p.Value, handler))) {
                handlers.Add(new KeyValuePair<int, T>(priority, handler));
            }
        }

        private static List<T> ByPriority<T>(List<KeyValuePair<int, T>> handlers)
        {
            return handlers.OrderByDescending(p => p.Key).Select(p => p.Value).ToList();
        }

        /// <summary>
        /// Classifies by the graphics memory, in megabytes.
        /// </summary>
        public static GpuLevel ClassifyGpuWindowsHelper()
        {
            return ClassifyByMemory(SystemInfo.graphicsMemorySize);
        }

        /// <summary>
        /// Macs share memory with the GPU, so the same amount counts one level lower.
        /// </summary>
        public static GpuLevel ClassifyGpuMacHelper()
        {
            GpuLevel level = ClassifyByMemory(SystemInfo.graphicsMemorySize);
            return level == GpuLevel.Low ? level : level - 1;
        }

        private static GpuLevel ClassifyByMemory(int memoryMb)
        {
            if (memoryMb >= 8000) return GpuLevel.Ultra;
            if (memoryMb >= 6000) return GpuLevel.VeryHigh;
            if (memoryMb >= 4000) return GpuLevel.High;
            if (memoryMb >= 2000) return GpuLevel.Medium;
            return GpuLevel.Low;
        }
    }
}
