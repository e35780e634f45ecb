/*
 * Level component that, when loading begins, sets itself as the static instance and creates the
 * shared GibsCache. It then initialises every DestructableBase in the scene inside a coroutine
 * that yields a frame whenever a quarter second of work has been spent.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    public class DestructablesManager : MonoBehaviour, ILevelStateListener
    {
        /// <summary>
        /// Seconds of initialisation work allowed before yielding a frame.
        /// </summary>
        readonly double TimeSlice = 0.25;
        public Breakable[] BreakableTemplates;

        private static DestructablesManager _instance;
        /// <summary>
        /// Set only when the InitBreakables coroutine starts, not in Awake.
        /// </summary>
        public static DestructablesManager Instance => _instance;

        private Level _level;

        private void Awake()
        {
            _level = GetComponent<Level>();
            _level.AddLevelStateListener(this);
        }

        private void OnDestroy()
        {
            _level.RemoveLevelStateListener(this);
        }

        public int LevelListenerPriority => 0;
        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            if (newState == Level.State.Loading)
            {
                // Hands the initialisation coroutine to the level's WaitFor.
                _level.WaitFor(InitBreakables(level), -700);
            }
        }

        private IEnumerator<NextUpdate> InitBreakables(Level level)
        {
            _instance = this;
            DestructableBase.InitCache(level);
            var breakables = FindObjectsOfType<DestructableBase>();
            var frameWatch = System.Diagnostics.Stopwatch.StartNew();
            var totalWatch = System.Diagnostics.Stopwatch.StartNew();
            var numFrames = 0;
            frameWatch.Start();
            foreach (var breakable in breakables)
            {
                // Init runs before the serialized state is applied, for each object in turn.
                breakable.Init();

                breakable.InitializeToSerializedState();

                // The check runs after each whole object, so a slice can overrun 0.25 seconds by
                // the cost of its last object.
                if (frameWatch.Elapsed.TotalSeconds > TimeSlice)
                {
                    yield return NextUpdate.NextFrame;
                    numFrames++;
                    frameWatch.Restart();
                }
            }
            Debug.Log($"Destructable objects building took {totalWatch.ElapsedMilliseconds}ms and {numFrames} frames");
        }
    }
}
