// Stand-in of the Unity engine's Animator: no pose is animated, but its controller's state machine runs with the clock. Each
// frame (EngineLoop, after Update and its coroutines) and on Update(deltaTime), a state whose conditions all hold is entered, the current
// state's time runs by the animator's and the state's speed, the clip's AnimationEvents whose time passes are sent to the
// object's MonoBehaviours by name (as SendMessage), its behaviours get OnStateEnter, OnStateUpdate and OnStateExit, and
// when a clip that does not loop ends, the state's next state is entered. Play enters a state by name or hash (one the
// controller does not know plays as an empty state of one second). There are no blends: a change of state is at once.
// The state lives beside the component, so a copy made by Instantiate starts afresh, as in the engine.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static readonly ConditionalWeakTable<Animator, Runtime> Runtimes = new ConditionalWeakTable<Animator, Runtime>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>
        /// This is stored but never read: UpdateAll runs every enabled animator with a controller
        /// each frame, whether it is seen or not.
        /// </summary>
        public AnimatorCullingMode cullingMode { get; set; }
        /// <summary>
        /// This is stored but never read. Disabling leaves the state as it was, where Unity resets
        /// it unless this is true.
        /// </summary>
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        /// <summary>The controller's parameters, and any other set on the animator.</summary>
        public AnimatorControllerParameter[] parameters => State.Parameters.ToArray();

        public void SetBool(string name, bool value) => Param(name, AnimatorControllerParameterType.Bool).defaultBool = value;
        public bool GetBool(string name) => Find(name)?.defaultBool ?? false;
        public void SetFloat(string name, float value) => Param(name, AnimatorControllerParameterType.Float).defaultFloat = value;
        public float GetFloat(string name) => Find(name)?.defaultFloat ?? 0f;
        public void SetInteger(string name, int value) => Param(name, AnimatorControllerParameterType.Int).defaultInt = value;
        public int GetInteger(string name) => Find(name)?.defaultInt ?? 0;
        public void SetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = true;
        public void ResetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(AnimatorStateInfo.Hash(stateName), layer, normalizedTime);

        /// <summary>A hash of 0 plays the layer's current state again.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Runtime runtime = State;
            // A layer of -1 plays on layer 0 here, while Unity plays on the first layer that has
            // the state.
            PlayedState current = runtime.Layer(layer);
            if (stateNameHash == 0 && current != null) stateNameHash = current.Hash;
            if (current != null && current.Hash == stateNameHash && float.IsNegativeInfinity(normalizedTime)) return;
            // Unity warns that the state could not be found and keeps playing the current one.
            // Here a null, empty state is entered.
            AnimatorControllerState state = StateByHash(stateNameHash);
            Enter(runtime, Math.Max(0, layer), state, stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            PlayedState state = State.Layer(layerIndex);
            return state == null ? default : Info(state);
        }

        /// <summary>There are no blends: the next state is empty.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            PlayedState state = State.Layer(layerIndex);
            return state?.Clip != null ? new[] { new AnimatorClipInfo(state.Clip) } : new AnimatorClipInfo[0];
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        public bool IsInTransition(int layerIndex) => false;

        /// <summary>This animator's own copies of its controller's state machine behaviours of that type.</summary>
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var found = new List<T>();
            foreach (List<StateMachineBehaviour> list in Behaviours(State).Values)
            {
                foreach (StateMachineBehaviour behaviour in list)
                {
                    if (behaviour is T t) found.Add(t);
                }
            }
            return found.ToArray();
        }

        /// <summary>Runs the state machine by deltaTime (scaled by speed) at once; 0 applies the parameters just set.</summary>
        public void Update(float deltaTime) => Advance(deltaTime * speed);

        /// <summary>Back to the controller's defaults: its parameters, and no state played.</summary>
        public void Rebind() => Runtimes.Remove(this);

        /// <summary>
        /// This does nothing here, while Unity applies the root motion of the frame's animation.
        /// </summary>
        public void ApplyBuiltinRootMotion() { }

        /// <summary>The engine's animation step of a frame, for every playing animator (EngineLoop).</summary>
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Animator animator in FindObjectsOfType<Animator>())
            {
                if (animator.isActiveAndEnabled && animator.runtimeAnimatorController != null) animator.Advance(deltaTime * animator.speed);
            }
        }

        // ---- the state machine ----

        private Runtime State
        {
            get
            {
                Runtime runtime = Runtimes.GetValue(this, _ => new Runtime());
                if (runtime.Controller != runtimeAnimatorController)
                {
                    runtime.Controller = runtimeAnimatorController;
                    runtime.Behaviours = null;
                    foreach (AnimatorControllerParameter declared in Declared)
                    {
                        if (declared != null && runtime.Parameters.Find(p => p.name == declared.name) == null)
                        {
                            runtime.Parameters.Add(new AnimatorControllerParameter { name = declared.name, type = declared.type, defaultBool = declared.defaultBool, defaultFloat = declared.defaultFloat, defaultInt = declared.defaultInt });
                        }
                    }
                }
                return runtime;
            }
        }

        private List<AnimatorControllerState> States => runtimeAnimatorController?.PlayedStates ?? new List<AnimatorControllerState>();

        private List<AnimatorControllerParameter> Declared => runtimeAnimatorController?.PlayedParameters ?? new List<AnimatorControllerParameter>();

        private AnimatorControllerState StateByHash(int hash) => States.Find(s => s != null && AnimatorStateInfo.Hash(s.name) == hash);

        private AnimatorControllerParameter Find(string name) => State.Parameters.Find(x => x.name == name);

        private AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type)
        {
            Runtime runtime = State;
            AnimatorControllerParameter p = runtime.Parameters.Find(x => x.name == name);
            // Unity warns that the parameter does not exist and changes nothing. Here an unknown
            // name is added, with the type of the call.
            if (p == null) runtime.Parameters.Add(p = new AnimatorControllerParameter { name = name, type = type });
            return p;
        }

        private Dictionary<AnimatorControllerState, List<StateMachineBehaviour>> Behaviours(Runtime runtime)
        {
            if (runtime.Behaviours == null)
            {
                runtime.Behaviours = new Dictionary<AnimatorControllerState, List<StateMachineBehaviour>>();
                foreach (AnimatorControllerState state in States)
                {
                    if (state == null || runtime.Behaviours.ContainsKey(state)) continue;
                    var copies = new List<StateMachineBehaviour>();
                    foreach (StateMachineBehaviour behaviour in state.behaviours ?? new List<StateMachineBehaviour>())
                    {
                        if (behaviour != null) copies.Add(Instantiate(behaviour));
                    }
                    runtime.Behaviours[state] = copies;
                }
            }
            return runtime.Behaviours;
        }

        private List<StateMachineBehaviour> BehavioursOf(Runtime runtime, PlayedState played) =>
            played.State != null && Behaviours(runtime).TryGetValue(played.State, out List<StateMachineBehaviour> list) ? list : new List<StateMachineBehaviour>();

        private AnimatorStateInfo Info(PlayedState state) =>
            new AnimatorStateInfo(state.Hash, state.Time / state.Length, state.Length, state.Clip != null && state.Clip.isLooping, state.State?.tag);

        private void Enter(Runtime runtime, int layer, AnimatorControllerState state, int hash, float normalizedTime)
        {
            PlayedState old = runtime.Layer(layer);
            if (old != null)
            {
                runtime.Played.Remove(old);
                foreach (StateMachineBehaviour behaviour in BehavioursOf(runtime, old)) Guarded(() => behaviour.OnStateExit(this, Info(old), layer));
            }
            AnimationClip clip = state != null ? runtimeAnimatorController.ClipOf(state) : null;
            var played = new PlayedState
            {
                Layer = layer,
                Hash = hash,
                State = state,
                Clip = clip,
                Length = clip != null && clip.length > 0f ? clip.length : 1f
            };
            played.Time = normalizedTime * played.Length;
            played.EventsFrom = played.Time;
            runtime.Played.Add(played);
            foreach (StateMachineBehaviour behaviour in BehavioursOf(runtime, played)) Guarded(() => behaviour.OnStateEnter(this, Info(played), layer));
        }

        private bool Holds(AnimatorControllerCondition condition)
        {
            AnimatorControllerParameter p = Find(condition.parameter);
            if (p == null) return false;
            float value = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.defaultBool ? 1f : 0f;
            switch (condition.mode)
            {
                case AnimatorConditionMode.If: return p.defaultBool;
                case AnimatorConditionMode.IfNot: return !p.defaultBool;
                case AnimatorConditionMode.Greater: return value > condition.threshold;
                case AnimatorConditionMode.Less: return value < condition.threshold;
                case AnimatorConditionMode.Equals: return value == condition.threshold;
                case AnimatorConditionMode.NotEqual: return value != condition.threshold;
                default: return false;
            }
        }

        /// <summary>The first other state whose conditions all hold, with its triggers reset.</summary>
        private AnimatorControllerState Transition(PlayedState current)
        {
            foreach (AnimatorControllerState state in States)
            {
                if (state?.conditions == null || state.conditions.Count == 0 || (current != null && current.State == state)) continue;
                if (!state.conditions.TrueForAll(Holds)) continue;
                foreach (AnimatorControllerCondition condition in state.conditions)
                {
                    AnimatorControllerParameter p = Find(condition.parameter);
                    if (p.type == AnimatorControllerParameterType.Trigger) p.defaultBool = false;
                }
                return state;
            }
            return null;
        }

        private void Advance(float deltaTime)
        {
            if (runtimeAnimatorController == null) return;
            Runtime runtime = State;
            // Only layer 0 starts by itself and takes conditional transitions here. Unity does
            // both on every layer.
            if (runtime.Layer(0) == null && States.Count > 0 && States[0] != null) Enter(runtime, 0, States[0], AnimatorStateInfo.Hash(States[0].name), 0f);
            // One change of state a step, as the engine takes one transition a frame.
            AnimatorControllerState next = Transition(runtime.Layer(0));
            if (next != null) Enter(runtime, 0, next, AnimatorStateInfo.Hash(next.name), 0f);
            foreach (PlayedState played in runtime.Played.ToArray())
            {
                if (!runtime.Played.Contains(played)) continue;
                float speedOfState = played.State != null ? played.State.speed : 1f;
                played.Time += deltaTime * speedOfState;
                bool loops = played.Clip != null && played.Clip.isLooping;
                bool ends = !loops && played.Time >= played.Length && played.State != null && !string.IsNullOrEmpty(played.State.next);
                RaiseEvents(runtime, played, loops, ends);
                if (!runtime.Played.Contains(played)) continue;
                foreach (StateMachineBehaviour behaviour in BehavioursOf(runtime, played)) Guarded(() => behaviour.OnStateUpdate(this, Info(played), played.Layer));
                if (ends && runtime.Played.Contains(played))
                {
                    AnimatorControllerState after = States.Find(s => s != null && s.name == played.State.next);
                    Enter(runtime, played.Layer, after, AnimatorStateInfo.Hash(played.State.next), 0f);
                }
            }
        }

        /// <summary>Sends the clip's events whose time the state has passed since the last step (each loop of a looping clip).</summary>
        private void RaiseEvents(Runtime runtime, PlayedState played, bool loops, bool ends)
        {
            AnimationEvent[] events = played.Clip?.events;
            float from = played.EventsFrom, to = played.Time;
            played.EventsFrom = to;
            if (events == null || events.Length == 0 || to < from) return;
            float length = played.Length;
            double cycleStart = loops ? Math.Floor(from / length) * length : 0;
            for (double cycle = cycleStart; cycle <= to; cycle += length)
            {
                foreach (AnimationEvent animationEvent in events)
                {
                    if (animationEvent == null) continue;
                    double at = cycle + animationEvent.time;
                    bool passed = at >= from && (at < to || (ends && at <= to));
                    if (!passed) continue;
                    if (!runtime.Played.Contains(played)) return;
                    Send(animationEvent, played.Clip);
                }
                if (!loops) break;
            }
        }

        /// <summary>Calls the event's function on each MonoBehaviour of the object, with the parameter its signature takes.</summary>
        private void Send(AnimationEvent animationEvent, AnimationClip clip)
        {
            var sent = new AnimationEvent
            {
                functionName = animationEvent.functionName,
                time = animationEvent.time,
                stringParameter = animationEvent.stringParameter,
                floatParameter = animationEvent.floatParameter,
                intParameter = animationEvent.intParameter,
                objectReferenceParameter = animationEvent.objectReferenceParameter,
                animatorClipInfo = new AnimatorClipInfo(clip)
            };
            bool received = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = FindReceiver(type, sent.functionName);
                    if (method == null) continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    object argument = null;
                    if (parameters.Length == 1)
                    {
                        Type p = parameters[0].ParameterType;
                        argument = p == typeof(AnimationEvent) ? sent : p == typeof(string) ? sent.stringParameter : p == typeof(float) ? sent.floatParameter : p == typeof(int) ? sent.intParameter : (object)sent.objectReferenceParameter;
                    }
                    try
                    {
                        method.Invoke(behaviour, parameters.Length == 1 ? new[] { argument } : null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, behaviour);
                    }
                    received = true;
                    break;
                }
            }
            if (!received) Debug.LogError($"'{name}' AnimationEvent '{sent.functionName}' on animation '{clip?.name}' has no receiver! Are you missing a component?", this);
        }

        /// <summary>A script's exception is logged, as the engine does, and the animator goes on.</summary>
        private void Guarded(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }

        private static MethodInfo FindReceiver(Type type, string functionName)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.Name == functionName && method.GetParameters().Length <= 1) return method;
            }
            return null;
        }

        private sealed class Runtime
        {
            public RuntimeAnimatorController Controller;
            public readonly List<AnimatorControllerParameter> Parameters = new List<AnimatorControllerParameter>();
            public readonly List<PlayedState> Played = new List<PlayedState>();
            public Dictionary<AnimatorControllerState, List<StateMachineBehaviour>> Behaviours;

            public PlayedState Layer(int layer) => Played.Find(s => s.Layer == Math.Max(0, layer));
        }

        private sealed class PlayedState
        {
            public int Layer;
            public int Hash;
            public AnimatorControllerState State;
            public AnimationClip Clip;
            public float Length;
            /// <summary>Seconds into the state (normalized time times length).</summary>
            public float Time;
            public float EventsFrom;
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate,
        CullUpdateTransforms,
        CullCompletely
    }
}
