// Stand-in of the Unity engine's RuntimeAnimatorController and AnimatorOverrideController: a controller asset that holds its
// parameters and its named states (a clip, a speed, a tag, the conditions on parameters that enter it from any state, the
// state that follows when its clip ends, and its state machine behaviours), as its data gives them; an override
// controller plays its base controller's states with its clip overrides.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        public List<AnimatorControllerState> states = new List<AnimatorControllerState>();

        public virtual AnimationClip[] animationClips
        {
            get
            {
                var clips = new List<AnimationClip>();
                foreach (AnimatorControllerState state in states)
                {
                    if (state?.clip != null && !clips.Contains(state.clip)) clips.Add(state.clip);
                }
                return clips.ToArray();
            }
        }

        /// <summary>The states played, and the clip that plays in a state.</summary>
        internal virtual List<AnimatorControllerState> PlayedStates => states;

        internal virtual List<AnimatorControllerParameter> PlayedParameters => parameters;

        internal virtual AnimationClip ClipOf(AnimatorControllerState state) => state.clip;
    }

    /// <summary>A state of a controller: entered by Play, by its conditions all holding, or as the state after another.</summary>
    [Serializable]
    public class AnimatorControllerState
    {
        public string name;
        public string tag;
        public AnimationClip clip;
        public float speed = 1f;
        /// <summary>All hold: the state is entered from any other (a trigger so used is reset). None: only Play or next enter it.</summary>
        public List<AnimatorControllerCondition> conditions = new List<AnimatorControllerCondition>();
        /// <summary>The state entered when the clip ends; none: a clip that does not loop holds its last frame.</summary>
        public string next;
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
    }

    [Serializable]
    public class AnimatorControllerCondition
    {
        public string parameter;
        public AnimatorConditionMode mode;
        public float threshold;
    }

    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> _overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController() { }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        internal override List<AnimatorControllerState> PlayedStates => runtimeAnimatorController != null ? runtimeAnimatorController.PlayedStates : states;

        internal override List<AnimatorControllerParameter> PlayedParameters => runtimeAnimatorController != null ? runtimeAnimatorController.PlayedParameters : parameters;

        internal override AnimationClip ClipOf(AnimatorControllerState state) => this[state.clip] ?? state.clip;

        /// <summary>The base controller's clips, each replaced by its override where one is set.</summary>
        public override AnimationClip[] animationClips
        {
            get
            {
                List<AnimationClip> clips = OriginalClips;
                for (int i = 0; i < clips.Count; i++) clips[i] = this[clips[i]] ?? clips[i];
                return clips.ToArray();
            }
        }

        public AnimationClip this[AnimationClip originalClip]
        {
            get => originalClip != null && _overrides.TryGetValue(originalClip, out AnimationClip clip) ? clip : null;
            set
            {
                if (originalClip != null) _overrides[originalClip] = value;
            }
        }

        public AnimationClip this[string name]
        {
            get => this[OriginalClips.Find(c => c.name == name)];
            set => this[OriginalClips.Find(c => c.name == name)] = value;
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip clip in OriginalClips) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, this[clip]));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides) this[pair.Key] = pair.Value;
        }

        private List<AnimationClip> OriginalClips
        {
            get
            {
                List<AnimationClip> clips = new List<AnimationClip>();
                if (runtimeAnimatorController != null)
                {
                    foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
                    {
                        if (clip != null && !clips.Contains(clip)) clips.Add(clip);
                    }
                }
                return clips;
            }
        }
    }
}
