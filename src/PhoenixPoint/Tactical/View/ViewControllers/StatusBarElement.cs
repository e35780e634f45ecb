/*
 * One pip of a status bar: it toggles between a full and an empty image and fires Animator
 * triggers for its colour state.
 */
using Base.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class StatusBarElement : MonoBehaviour
    {
        [Bind] private Image _full;
        [Bind] private Image _empty;

        private Animator _animator;

        private void Awake()
        {
            // Fills the [Bind] image fields; this must happen in Awake, before any Full or Empty
            // call.
            Binder.BindFields(this, null);
            _animator = GetComponent<Animator>();
        }

        public void SetHealthStatusElement()
        {
            // Triggers are skipped while the animator is inactive or disabled, so that state
            // change is lost, not deferred.
            if (_animator.isActiveAndEnabled)
            {
                _animator.SetTrigger("Health");
            }
        }

        public void SetWillpowerStatusElement()
        {
            if (_animator.isActiveAndEnabled)
            {
                _animator.SetTrigger("Willpower");
            }
        }

        public void SetOverchargedStatusElement()
        {
            if (_animator.isActiveAndEnabled)
            {
                _animator.SetTrigger("Overcharged");
            }
        }

        /// <summary>
        /// The full and empty images are always switched as a pair, so exactly one of them is
        /// visible.
        /// </summary>
        public void FullElement()
        {
            _full.enabled = true;
            _empty.enabled = false;
        }

        public void EmptyElement()
        {
            _full.enabled = false;
            _empty.enabled = true;
        }
    }
}
