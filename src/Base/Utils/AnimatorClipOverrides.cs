using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// The clip replacements of an animator override controller: each original clip and the clip
    /// that plays in its place (null for none). Changes are kept here until ApplyOverrides hands
    /// them to the controller.
    /// </summary>
    public class AnimatorClipOverrides : IEnumerable<KeyValuePair<AnimationClip, AnimationClip>>
    {
        private readonly List<KeyValuePair<AnimationClip, AnimationClip>> _overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();

        public AnimatorOverrideController Controller { get; }

        public AnimatorClipOverrides(AnimatorOverrideController controller)
        {
            Controller = controller;
            controller.GetOverrides(_overrides);
        }

        /// <summary>
        /// Puts an override controller over the animator's controller, so its clips can be
        /// replaced.
        /// </summary>
        public static AnimatorClipOverrides CreateAnimatorClipOverrides(Animator animator)
        {
            var controller = animator.runtimeAnimatorController as AnimatorOverrideController
                ?? new AnimatorOverrideController(animator.runtimeAnimatorController);
            animator.runtimeAnimatorController = controller;
            return new AnimatorClipOverrides(controller);
        }

        public AnimationClip this[AnimationClip original]
        {
            get => _overrides.FirstOrDefault(o => o.Key == original).Value;
            set
            {
                int index = _overrides.FindIndex(o => o.Key == original);
                if (index >= 0)
                {
                    _overrides[index] = new KeyValuePair<AnimationClip, AnimationClip>(original, value);
                }
            }
        }

        public IEnumerable<AnimationClip> GetOverridableClips()
        {
            return _overrides.Select(o => o.Key);
        }

        public void ApplyOverrides()
        {
            Controller.ApplyOverrides(_overrides);
        }

        /// <summary>
        /// Overrides each original clip with the replacement at the same place in the second list,
        /// then applies all overrides.
        /// </summary>
        public void ApplyOverrides(IEnumerable<AnimationClip> originals, IEnumerable<AnimationClip> replacements)
        {
            foreach ((AnimationClip original, AnimationClip replacement) in originals.Zip(replacements, (o, r) => (o, r)))
            {
                this[original] = replacement;
            }
            ApplyOverrides();
        }

        public IEnumerator<KeyValuePair<AnimationClip, AnimationClip>> GetEnumerator() => _overrides.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
