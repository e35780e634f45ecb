// Stand-in of the Unity engine's Animator: keeps its parameters, controller and the state last played; no pose is animated. A played state's normalized time runs with the clock, over its clip's length where the controller has a clip of that name, else over one second.
// State is held in lists, which Instantiate copies, so a copy of an animator does not share it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly List<AnimatorControllerParameter> _parameters = new List<AnimatorControllerParameter>();
        private readonly List<PlayedState> _states = new List<PlayedState>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        /// <summary>The parameters set so far (no controller asset declares any).</summary>
        public AnimatorControllerParameter[] parameters => _parameters.ToArray();

        public void SetBool(string name, bool value) => Param(name, AnimatorControllerParameterType.Bool).defaultBool = value;
        public bool GetBool(string name) => _parameters.Find(p => p.name == name)?.defaultBool ?? false;
        public void SetFloat(string name, float value) => Param(name, AnimatorControllerParameterType.Float).defaultFloat = value;
        public void SetInteger(string name, int value) => Param(name, AnimatorControllerParameterType.Int).defaultInt = value;
        public int GetInteger(string name) => _parameters.Find(p => p.name == name)?.defaultInt ?? 0;
        public void SetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = true;
        public void ResetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(AnimatorStateInfo.Hash(stateName), layer, normalizedTime, stateName);

        /// <summary>A hash of 0 plays the layer's current state again.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateNameHash == 0 && State(layer) is PlayedState current) stateNameHash = current.Hash;
            Play(stateNameHash, layer, normalizedTime, null);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            PlayedState state = State(layerIndex);
            if (state == null) return default;
            float length = state.Clip != null && state.Clip.length > 0f ? state.Clip.length : 1f;
            float normalized = state.StartNormalizedTime + (Time.time - state.StartTime) * speed / length;
            return new AnimatorStateInfo(state.Hash, normalized, length, state.Clip != null && state.Clip.isLooping);
        }

        /// <summary>There are no transitions: the next state is empty.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            PlayedState state = State(layerIndex);
            return state?.Clip != null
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
            _states.Remove(State(layer));
            _states.Add(new PlayedState
            {
                Layer = System.Math.Max(0, layer),
                Hash = hash,
                Clip = clip,
                StartTime = Time.time,
                StartNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime
            });
        }

        private PlayedState State(int layer) => _states.Find(s => s.Layer == System.Math.Max(0, layer));

        private AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter p = _parameters.Find(x => x.name == name);
            if (p == null) _parameters.Add(p = new AnimatorControllerParameter { name = name, type = type });
            return p;
        }

        private sealed class PlayedState
        {
            public int Layer;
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
