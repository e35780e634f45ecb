/*
 * Lets a flag switch Animator root motion on or off; when false, the callback applies nothing, so
 * animation never moves the object.
 */
using UnityEngine;

namespace Base.Utils.Animations
{
    public class RootMotion : MonoBehaviour
    {
        public bool enableRootMotion;
        private Animator animator;

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Defining this callback takes over root motion from the Animator, so skipping the call
        /// below drops it.
        /// </summary>
        private void OnAnimatorMove()
        {
            if (enableRootMotion)
            {
                animator.ApplyBuiltinRootMotion();
            }
        }
    }
}
