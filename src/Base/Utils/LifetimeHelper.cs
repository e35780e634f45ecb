/*
 * Destroys its GameObject after a timed lifetime, or at once when it is disabled. The timer is set
 * on enable from DurationModification plus any particle system duration, and registered callbacks
 * can each postpone the destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Base.Utils
{
	public class LifetimeHelper : MonoBehaviour
	{
		public float DurationModification;

		private float _destroyTime = -1.0f;
		private IList<Func<bool>> _shouldDestroyFuncs;

		public void AddShouldDestroyFunc(Func<bool> shouldDestroyFunc)
		{
			if (_shouldDestroyFuncs == null) _shouldDestroyFuncs = new List<Func<bool>>();
			_shouldDestroyFuncs.Add(shouldDestroyFunc);
		}

		private void OnEnable()
		{
			var ps         = GetComponent<ParticleSystem>();
			var autoHandle = DurationModification;
			if (ps != null) autoHandle += ps.main.duration;
			// A total of zero or less sets no destroy time, for example with no particle system
			// and DurationModification 0.
			SetDestroyAfter(autoHandle);
		}

		private void OnDisable()
		{
			Destroy(gameObject);
		}

		private void Update()
		{
			if (_destroyTime > 0.0f && Time.time >= _destroyTime)
			{
				var canDestroy = true;
				if (_shouldDestroyFuncs != null) foreach (var func in _shouldDestroyFuncs) if (!func()) { canDestroy = false; break; }
				if (canDestroy) Destroy(gameObject);
			}
		}

		public void SetDestroyAfter(float duration)
		{
			if (duration > 0.0f) _destroyTime = Time.time + duration;
		}
	}
}
