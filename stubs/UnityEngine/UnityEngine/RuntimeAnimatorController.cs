// Stand-in of the Unity engine's RuntimeAnimatorController and AnimatorOverrideController: controller assets that hold their clips; an override controller keeps its clip overrides.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> Clips = new List<AnimationClip>();

        public virtual AnimationClip[] animationClips => Clips.ToArray();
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
