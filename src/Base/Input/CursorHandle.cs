using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Base.Input
{
    /// <summary>
    /// A request for how the mouse cursor should be: locked or not, shown or not. Among the active
    /// handles, the one with the highest priority that sets a value decides it; ApplyAll hands the
    /// result to the engine.
    /// </summary>
    public class CursorHandle
    {
        private static readonly List<CursorHandle> _active = new List<CursorHandle>();

        private readonly CursorLockMode? _lockMode;
        private bool? _visible;
        private readonly int _priority;

        public CursorHandle(CursorLockMode? lockMode, bool? visible, int priority, bool active = false)
        {
            _lockMode = lockMode;
            _visible = visible;
            _priority = priority;
            SetActive(active);
        }

        /// <summary>
        /// Whether the cursor is shown while this handle decides it; null leaves it to the others.
        /// </summary>
        public bool? CursorVisible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>
        /// Gives up this handle's say over the cursor until it is set active again.
        /// </summary>
        public void Release()
        {
            SetActive(false);
        }

        public void SetActive(bool active)
        {
            if (active && !_active.Contains(this))
            {
                _active.Add(this);
            }
            else if (!active)
            {
                _active.Remove(this);
            }
        }

        public static void ApplyAll()
        {
            List<CursorHandle> byPriority = _active.OrderByDescending(h => h._priority).ToList();
            CursorLockMode? lockMode = byPriority.Select(h => h._lockMode).FirstOrDefault(m => m.HasValue);
            bool? visible = byPriority.Select(h => h._visible).FirstOrDefault(v => v.HasValue);
            if (lockMode.HasValue)
            {
                Cursor.lockState = lockMode.Value;
            }
            if (visible.HasValue)
            {
                Cursor.visible = visible.Value;
            }
        }
    }
}
