/*
 * Runs an expiration countdown for a globe marker as a coroutine, then hands the marker to a
 * callback when it ends. Calling StartExpiringTimer again while the countdown runs replaces the
 * remaining time and the callback, and does not start a second coroutine. StopExpiringTimer, which
 * OnDestroy also calls, cancels the countdown without invoking the callback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class GlobeMarker : MonoBehaviour
    {
        [SerializeField]
        public GlobeMarkerType Type;

        [SerializeField]
        public Animator Animator;
        private Coroutine _expiringCoroutine;

        private float _expiringTimer;
        private Action<GlobeMarker> _expirationCallback;

        private void Awake()
        {
            // Replaces any serialized Animator with the one on the first child. This throws if the
            // marker has no children.
            Animator = transform.GetChild(0).GetComponent<Animator>();
        }

        public void OnDestroy()
        {
            StopExpiringTimer();
        }

        public void ResetAnimation()
        {
            // Plays the default state of layer 0 at normalized time 1, which is the end of its
            // animation.
            Animator.Play(0, 0, 1.0f);
        }

        public void StopExpiringTimer()
        {
            if (_expiringCoroutine != null)
            {
                StopCoroutine(_expiringCoroutine);
                // Stopping discards both the remaining time and the pending callback's chance to
                // run.
                _expiringTimer = 0;
                _expiringCoroutine = null;
            }
        }

        public void StartExpiringTimer(float time, Action<GlobeMarker> callback)
        {
            _expiringTimer = time;

            // For example, StartExpiringTimer(2) with 0.5 s left sets the remaining time to 2 and
            // keeps the running coroutine.
            if(_expiringCoroutine == null)
            {
                _expiringCoroutine = StartCoroutine(UpdateExpirationTimer());
            }

            _expirationCallback = callback;
        }

        private IEnumerator UpdateExpirationTimer()
        {
            do
            {
                // Yields before counting down, so even a time of 0 or less waits one frame before
                // expiring.
                yield return null;
                _expiringTimer -= Time.deltaTime;
            } while (_expiringTimer > 0);

            // State is cleared before the invoke, so the callback can call StartExpiringTimer
            // again and get a fresh coroutine.
            _expiringCoroutine = null;
            var callback = _expirationCallback;
            _expirationCallback = null;
            callback?.Invoke(this);
        }
    }
}
