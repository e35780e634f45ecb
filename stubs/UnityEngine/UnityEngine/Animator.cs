// Stand-in of the Unity engine's Animator: keeps its parameters, controller and the state last played; no pose is animated. A played state's normalized time runs with the clock, over its clip's length where the controller has a clip of that name, else over one second.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, AnimatorControllerParameter> _parameters = new Dictionary<int, AnimatorControllerParameter>();
        private readonly Dictionary<int, PlayedState> _states = new Dictionary<int, PlayedState>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool fireEvents { get; set; } = true;
        public bool logWarnings { get; set; } = true;
        public bool hasBoundPlayables => false;
        public bool isInitialized => runtimeAnimatorController != null;
        public int layerCount => 1;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;

        /// <summary>The parameters set so far (no controller asset declares any).</summary>
        public AnimatorControllerParameter[] parameters => new List<AnimatorControllerParameter>(_parameters.Values).ToArray();

        public int parameterCount => _parameters.Count;

        public static int StringToHash(string name) => AnimatorStateInfo.Hash(name);

        public void SetBool(string name, bool value) => Param(name, AnimatorControllerParameterType.Bool).defaultBool = value;
        public void SetBool(int id, bool value) => Param(id, null, AnimatorControllerParameterType.Bool).defaultBool = value;
        public bool GetBool(string name) => Find(StringToHash(name))?.defaultBool ?? false;
        public bool GetBool(int id) => Find(id)?.defaultBool ?? false;
        public void SetFloat(string name, float value) => Param(name, AnimatorControllerParameterType.Float).defaultFloat = value;
        public void SetFloat(int id, float value) => Param(id, null, AnimatorControllerParameterType.Float).defaultFloat = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => Find(StringToHash(name))?.defaultFloat ?? 0f;
        public float GetFloat(int id) => Find(id)?.defaultFloat ?? 0f;
        public void SetInteger(string name, int value) => Param(name, AnimatorControllerParameterType.Int).defaultInt = value;
        public void SetInteger(int id, int value) => Param(id, null, AnimatorControllerParameterType.Int).defaultInt = value;
        public int GetInteger(string name) => Find(StringToHash(name))?.defaultInt ?? 0;
        public int GetInteger(int id) => Find(id)?.defaultInt ?? 0;
        public void SetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = true;
        public void SetTrigger(int id) => Param(id, null, AnimatorControllerParameterType.Trigger).defaultBool = true;
        public void ResetTrigger(string name) => Param(name, AnimatorControllerParameterType.Trigger).defaultBool = false;
        public void ResetTrigger(int id) => Param(id, null, AnimatorControllerParameterType.Trigger).defaultBool = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime, stateName);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateNameHash, layer, normalizedTime, null);

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => Play(stateName, layer, normalizedTimeOffset);

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer, 0f);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!_states.TryGetValue(System.Math.Max(0, layerIndex), out PlayedState state)) return default;
            float length = state.Clip != null && state.Clip.length > 0f ? state.Clip.length : 1f;
            float normalized = state.StartNormalizedTime + (Time.time - state.StartTime) * speed / length;
            return new AnimatorStateInfo(state.Hash, normalized, length, speed, state.Clip != null && state.Clip.isLooping);
        }

        /// <summary>There are no transitions: the next state is empty.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return _states.TryGetValue(System.Math.Max(0, layerIndex), out PlayedState state) && state.Clip != null
                ? new[] { new AnimatorClipInfo(state.Clip, 1f) }
                : new AnimatorClipInfo[0];
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        public int GetCurrentAnimatorClipInfoCount(int layerIndex) => GetCurrentAnimatorClipInfo(layerIndex).Length;

        public bool IsInTransition(int layerIndex) => false;

        public bool HasState(int layerIndex, int stateID) => _states.TryGetValue(layerIndex, out PlayedState s) && s.Hash == stateID;

        /// <summary>No controller asset holds state machine behaviours.</summary>
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];

        public float GetLayerWeight(int layerIndex) => layerIndex == 0 ? 1f : 0f;
        public void SetLayerWeight(int layerIndex, float weight) { }
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;
        public string GetLayerName(int layerIndex) => layerIndex == 0 ? "Base Layer" : null;

        public void Update(float deltaTime) { }

        public void Rebind()
        {
            _states.Clear();
        }

        public void ApplyBuiltinRootMotion() { }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }

        private void Play(int hash, int layer, float normalizedTime, string stateName)
        {
            AnimationClip clip = null;
            if (runtimeAnimatorController != null)
            {
                foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                {
                    if (c != null && (StringToHash(c.name) == hash || (stateName != null && c.name == stateName))) clip = c;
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

        private AnimatorControllerParameter Find(int id) => _parameters.TryGetValue(id, out AnimatorControllerParameter p) ? p : null;

        private AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type) => Param(StringToHash(name), name, type);

        private AnimatorControllerParameter Param(int id, string name, AnimatorControllerParameterType type)
        {
            if (!_parameters.TryGetValue(id, out AnimatorControllerParameter p))
            {
                _parameters[id] = p = new AnimatorControllerParameter { name = name ?? id.ToString(), type = type };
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
        public int nameHash => Animator.StringToHash(name);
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

    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }
}
