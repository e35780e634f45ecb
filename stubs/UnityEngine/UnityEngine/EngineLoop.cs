// Stand-in of the Unity engine's player loop: whatever plays the engine player's part (a host program,
// a test) calls RunFrame once a frame. A frame advances Time, finishes pending scene loads, then runs
// Start, FixedUpdate, Update, Invoke, coroutines, the animators, the video players, LateUpdate, OnGUI and end-of-frame coroutines in
// DefaultExecutionOrder order, and last destroys the objects that Object.Destroy scheduled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private enum Phase
        {
            Update,
            FixedUpdate,
            EndOfFrame,
        }

        private sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
        }

        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<Type, int> ExecutionOrders = new Dictionary<Type, int>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Invocation> Invocations = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> DestroyQueue = new List<KeyValuePair<Object, float>>();
        private static bool behavioursSorted = true;
        private static long creationCounter;

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            SceneManager.ProcessPendingOperations();

            foreach (MonoBehaviour behaviour in OrderedBehaviours())
            {
                if (IsRunning(behaviour))
                {
                    behaviour.RunStart();
                }
            }

            ResourceManagement.AsyncOperations.PendingOperations.CompleteAll();

            for (int steps = 0; Time.fixedTime + Time.fixedDeltaTime <= Time.time; steps++)
            {
                if (steps * Time.fixedDeltaTime >= Time.MaximumDeltaTime)
                {
                    Time.fixedTime = Time.time;
                    break;
                }
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                SendToAll("FixedUpdate");
                StepCoroutines(Phase.FixedUpdate);
                Time.inFixedTimeStep = false;
            }

            SendToAll("Update");
            RunInvocations();
            StepCoroutines(Phase.Update);
            Animator.UpdateAll(Time.deltaTime);
            Video.VideoPlayer.UpdateAll(Time.deltaTime);
            SendToAll("LateUpdate");
            // OnGUI runs once a frame here. Unity calls it several times a frame: at least once
            // for the Layout event and once for the Repaint event, and again for each input event.
            GUI.RunPass(() => SendToAll("OnGUI"));
            StepCoroutines(Phase.EndOfFrame);
            DestroyScheduledObjects();
        }

        /// <summary>
        /// Stand-in only: what a new engine process starts from, for a host that launches the game again in the same
        /// process (a test). The objects of every scene and of DontDestroyOnLoad are destroyed, as at a Single load, and
        /// the frame loop's scripts, coroutines, invokes and destroys, the loaded data with its prefabs and defs, and the
        /// colliders are forgotten; the next scene load reads the data again.
        /// </summary>
        public static void NewLaunch()
        {
            SceneManager.UnloadAll();
            Behaviours.Clear();
            behavioursSorted = true;
            Coroutines.Clear();
            Invocations.Clear();
            DestroyQueue.Clear();
            ResourceManagement.AsyncOperations.PendingOperations.Clear();
            GameData.Forget();
            ScriptableObject.ForgetAll();
            lock (Collider.Live) Collider.Live.Clear();
            Application.isQuitRequested = false;
        }

        internal static long NextCreationOrder() => Interlocked.Increment(ref creationCounter);

        internal static void Register(MonoBehaviour behaviour)
        {
            Behaviours.Add(behaviour);
            behavioursSorted = false;
        }

        internal static void Unregister(MonoBehaviour behaviour) => Behaviours.Remove(behaviour);

        internal static int ExecutionOrderOf(Type type)
        {
            if (!ExecutionOrders.TryGetValue(type, out int order))
            {
                order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                ExecutionOrders[type] = order;
            }
            return order;
        }

        private static MonoBehaviour[] OrderedBehaviours()
        {
            if (!behavioursSorted)
            {
                Behaviours.Sort((a, b) =>
                {
                    int byOrder = ExecutionOrderOf(a.GetType()).CompareTo(ExecutionOrderOf(b.GetType()));
                    // Ties in execution order fall back to creation order, so scripts with equal
                    // order always run oldest first. Unity leaves the order among such scripts
                    // undefined.
                    return byOrder != 0 ? byOrder : a.creationOrder.CompareTo(b.creationOrder);
                });
                behavioursSorted = true;
            }
            return Behaviours.ToArray();
        }

        private static bool IsRunning(MonoBehaviour behaviour) =>
            !behaviour.destroyed && behaviour.awoken && behaviour.enabled && !behaviour.gameObject.dormant && behaviour.gameObject.activeInHierarchy;

        private static void SendToAll(string message)
        {
            foreach (MonoBehaviour behaviour in OrderedBehaviours())
            {
                if (!IsRunning(behaviour))
                {
                    continue;
                }
                if (!behaviour.started)
                {
                    behaviour.RunStart();
                    if (!IsRunning(behaviour))
                    {
                        continue;
                    }
                }
                behaviour.SendLifecycleMessage(message);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (coroutine.owner == (object)owner && match(coroutine))
                {
                    coroutine.finished = true;
                    Coroutines.Remove(coroutine);
                }
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            bool running;
            try
            {
                running = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, coroutine.owner);
                running = false;
            }
            if (!running || coroutine.finished)
            {
                coroutine.finished = true;
                Coroutines.Remove(coroutine);
                return;
            }
            object current = coroutine.routine.Current;
            coroutine.yieldFrame = Time.frameCount;
            if (current is IEnumerator nested && !(current is Coroutine))
            {
                current = StartCoroutine(coroutine.owner, nested);
            }
            else if (current is WaitForSeconds wait)
            {
                coroutine.resumeTime = Time.time + wait.seconds;
            }
            coroutine.waitingFor = current;
        }

        private static bool IsReady(Coroutine coroutine, Phase phase)
        {
            switch (coroutine.waitingFor)
            {
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
            }
            if (phase != Phase.Update || Time.frameCount <= coroutine.yieldFrame)
            {
                return false;
            }
            switch (coroutine.waitingFor)
            {
                case WaitForSeconds _:
                    return Time.time >= coroutine.resumeTime;
                case Coroutine other:
                    return other.finished;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        private static void StepCoroutines(Phase phase)
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (!coroutine.finished && IsReady(coroutine, phase))
                {
                    Advance(coroutine);
                }
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay) =>
            Invocations.Add(new Invocation { Owner = owner, MethodName = methodName, Time = Time.time + delay });

        internal static void CancelInvokes(MonoBehaviour owner, string methodName) =>
            Invocations.RemoveAll(i => i.Owner == (object)owner && (methodName == null || i.MethodName == methodName));

        private static void RunInvocations()
        {
            foreach (Invocation invocation in Invocations.ToArray())
            {
                if (invocation.Time > Time.time || !Invocations.Contains(invocation))
                {
                    continue;
                }
                Invocations.Remove(invocation);
                MonoBehaviour owner = invocation.Owner;
                if (owner == null || !owner.gameObject.activeInHierarchy)
                {
                    continue;
                }
                MethodInfo method = MonoBehaviour.FindMessage(owner.GetType(), invocation.MethodName);
                if (method == null)
                {
                    Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{invocation.MethodName} couldn't be called.", owner);
                    continue;
                }
                try
                {
                    method.Invoke(owner, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, owner);
                }
            }
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float delay) => DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        private static void DestroyScheduledObjects()
        {
            foreach (KeyValuePair<Object, float> entry in DestroyQueue.ToArray())
            {
                if (entry.Value <= Time.time)
                {
                    DestroyQueue.Remove(entry);
                    Object.DestroyImmediate(entry.Key);
                }
            }
        }
    }
}
