/*
 * Clones its own object at intervals, removes this component from each clone, and grows each clone
 * while its alpha fades from AlphaInitial toward AlphaTarget over Duration seconds. Spawn
 * registers one closure per clone in _update. Update spawns when the interval has passed, then
 * runs the closures and drops each that returns false. Disabling destroys all clones and clears
 * the once flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
	public class HilightScaleFade : MonoBehaviour
	{
		public float ScaleSpeed = 1f;
		public float ScaleInitial = 1f;
		public float AlphaInitial = 1f;
		public float AlphaTarget;
		public float Duration = .5f;
		public float SpawnInterval = 1f;
		public bool Once;

		private float _lastSpawnTimestamp;
		private bool _spawnedOnce;
		/// <summary>
		/// Each entry advances one clone, or destroys it when passed true; false means the clone is
		/// gone.
		/// </summary>
		private List<Func<bool, bool>> _update = new List<Func<bool, bool>>();

		private void Spawn()
		{
			Color color;
			Action<Color> setColor;

			var clone = Instantiate(gameObject, transform.parent);
			// Without this removal the clone would start spawning clones of its own.
			DestroyImmediate(clone.GetComponent<HilightScaleFade>());
			var renderer = clone.GetComponent<Renderer>();

			if (renderer is SpriteRenderer)
			{
				var spriteRenderer = renderer as SpriteRenderer;
				color = spriteRenderer.color;
				setColor = c => spriteRenderer.color = c;
			}
			else
			{
				color = renderer.material.GetColor("_Color");
				Material mat = clone.GetComponent<Renderer>().material;
				setColor = c => mat.SetColor("_Color", c);
			}

			var startTime = Time.time;
			var localScale = transform.localScale;
			var scale = ScaleInitial;
			color.a = AlphaInitial;

			_update.Add(destroyClone =>
			{
				if (destroyClone)
				{
					Destroy(clone);
					return false;
				}

				scale += Time.deltaTime * ScaleSpeed;
				clone.transform.localScale = new Vector3(
					localScale.x * scale,
					localScale.y * scale,
					localScale.z * scale);

				// With Duration 0.5, a clone 0.25 seconds old has t 0.5, so its alpha is halfway
				// to AlphaTarget.
				var t = (Time.time - startTime) / Duration;

				if (t >= 1f)
				{
					Destroy(clone);
					return false;
				}

				color.a = Mathf.Lerp(AlphaInitial, AlphaTarget, t);
				setColor(color);
				return true;
			});
		}

		void OnDisable()
		{
			foreach (var update in _update)
			{
				update(true);
			}

			_update.Clear();
			_spawnedOnce = false;
		}

		void Update()
		{
			if ((!Once || !_spawnedOnce) && Time.time - _lastSpawnTimestamp >= SpawnInterval)
			{
				Spawn();
				_lastSpawnTimestamp = Time.time;
				_spawnedOnce = true;
			}

			for (var i = _update.Count - 1; i >= 0; --i)
			{
				if (!_update[i](false))
				{
					_update.RemoveAt(i);
				}
			}
		}
	}
}
