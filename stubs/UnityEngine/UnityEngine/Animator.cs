// Stand-in of the Unity engine's Animator: keeps its parameters, controller and the state last played; no pose is animated. A played state's normalized time runs with the clock, over its clip's length where the controller has a clip of that name, else over one second.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, AnimatorControllerParameter> _parameters = new Dictionary<string, AnimatorControllerParameter>();
        private readonly Dictionary<int, PlayedState> _states = new Dictionary<int, PlayedState>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        /// <summary>The parameters set so far (no controller asset declares any).</summary>
        public AnimatorControllerParameter[] parameters => new List<AnimatorControllerParameter>(_parameters.Values).ToArray();

        public void SetBool(string name, bool value) => Param(name, AnimatorControllerParameterType.Bool).defaultBool = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out AnimatorControllerParameter p) && p.defaultBool;
        public void SetFloat(string name, float value) => Param(name, AnimatorControllerParameterType.Float).defaultFloat = value;
        public void SetInteger(string name, int value) => Param(name, AnimatorControllerParameterType.Int).defaultInt = value;
        public int GetInteger(string name) => _parameters.TryGetValue(name, out AnimatorControllerParameter p) ? p.defaultInt : 0;
        public void SetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = true;
        public void ResetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(AnimatorStateInfo.Hash(stateName), layer, normalizedTime, stateName);

        /// <summary>A hash of 0 plays the layer's current state again.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateNameHash == 0 && _states.TryGetValue(System.Math.Max(0, layer), out PlayedState current)) stateNameHash = current.Hash;
            Play(stateNameHash, layer, normalizedTime, null);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!_states.TryGetValue(System.Math.Max(0, layerIndex), out PlayedState state)) return default;
            float length = state.Clip != null && state.Clip.length > 0f ? state.Clip.length : 1f;
            float normalized = state.StartNormalizedTime + (Time.time - state.StartTime) * speed / length;
            return new AnimatorStateInfo(state.Hash, normalized, length, state.Clip != null && state.Clip.isLooping);
        }

        /// <summary>There are no transitions: the next state is empty.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return _states.TryGetValue(System.Math.Max(0, layerIndex), out PlayedState state) && state.Clip != null
                ? new[] { new AnimatorClipInfo(state.Clip) }
                : new AnimatorClipInfo[0];
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        public bool IsInTransition(int layerIndex) => false;

        /// <summary>No controller asset holds state machine behaviours.</summary>
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];

        public void Update(float deltaTime) { }

        public void Rebind() => _states.Clear();

        public void ApplyBuiltinRootMotion() { }

        private void Play(int hash, int layer, float normalizedTime, string stateName)
        {
            AnimationClip clip = null;
            if (runtimeAnimatorController != null)
            {
                foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                {
                    if (c != null && (AnimatorStateInfo.Hash(c.name) == hash || c.name == stateName)) clip = c;
                }
            }
            _states[System.Math.Max(0, layer)] = new PlayedState
            {
                Hash = hash,
                Clip = clip,
                StartTime = Time.time,
                StartNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime
            };
        }

        private AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type)
        {
            if (!_parameters.TryGetValue(name, out AnimatorControllerParameter p))
            {
                _parameters[name] = p = new AnimatorControllerParameter { name = name, type = type };
            }
            return p;
        }

        private sealed class PlayedState
        {
            public int Hash;
            public AnimationClip Clip;
            public float StartTime;
            public float StartNormalizedTime;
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
