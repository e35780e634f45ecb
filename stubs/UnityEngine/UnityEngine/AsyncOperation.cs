// Stand-in of the Unity engine's AsyncOperation: a load or unload that finishes on a later frame.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove => completedHandlers -= value;
        }

        /// <summary>
        /// Nothing here moves isDone or progress over frames, unlike Unity; they change only when
        /// Complete is called.
        /// </summary>
        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            handlers?.Invoke(this);
        }
    }
}
