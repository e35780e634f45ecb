/*
 * Loads the asset dependencies of a set of root objects through AssetsManager and releases them on
 * Dispose. Each StartLoadingRoots call runs its own Timing coroutine, and IsLoading is true while
 * any of them is tracked. Completion callbacks fire once, when the last tracked load ends. Roots
 * stay owned by this loader until Dispose, which stops any running loads and releases the roots
 * with the loader as owner.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.Assets
{
	public class AssetsReferencesLoader : IDisposable
	{
		public bool IsLoading => _loadCrts.Count > 0;

		public Timing Timing { get; }

		public int LoadedCount => _ownedRoots.Count;

		public event Action FinishedLoading;

		private AssetsManager _manager;

		private List<IUpdateable> _loadCrts = new List<IUpdateable>(1);
		private HashSet<object> _ownedRoots = new HashSet<object>();
		private Action _onLoadedCallbacks;
		private Type[] _allowedTypes;

		public AssetsReferencesLoader()
		{
			_manager = GameUtl.GameComponent<AssetsManager>();
			Timing = GameUtl.Game().GetComponent<Game>().Timing;
		}

		public AssetsReferencesLoader(IEnumerable<object> objects, object source) : this()
		{
			StartLoadingRoots(objects, source);
		}

		public void Dispose()
		{
			foreach (var loadCrt in _loadCrts)
				loadCrt.Stop();
			_loadCrts.Clear();

			if (_manager && _ownedRoots.Count > 0)
			{
				_manager.ReleaseDependencies(_ownedRoots, this);
			}

			_ownedRoots.Clear();
		}

		public void SetAllowedTypes(Type[] allowedTypes)
		{
			_allowedTypes = allowedTypes;
		}

		public void StartLoadingRoots(IEnumerable<object> objects, object source, Action onLoadingCompleted = null)
		{
			if (onLoadingCompleted != null)
			{
				_onLoadedCallbacks += onLoadingCompleted;
			}

			var crt = Timing.Start(LoadRootsImpl(objects, source));
			// A coroutine that has already stopped when Start returns is not tracked.
			if (!crt.Stopped)
			{
				_loadCrts.Add(crt);
			}
		}

		public IEnumerator<NextUpdate> LoadRoots(IEnumerable<object> objects, object source)
		{
			//start load
			StartLoadingRoots(objects, source);
			//just wait
			while (_loadCrts.Count > 0)
			{
				yield return NextUpdate.NextFrame;
			}
		}
		
		private IEnumerator<NextUpdate> LoadRootsImpl(IEnumerable<object> objects, object source)
		{
			var objectsToLoad = new HashSet<object>();

			foreach (var def in objects)
			{
				// Roots that are already owned, or repeated in the input, are skipped. A root
				// counts as owned before its loading finishes, so Dispose releases it even
				// mid-load.
				if (_ownedRoots.Add(def))
					objectsToLoad.Add(def);
			}

			if (objectsToLoad.Count > 0)
				yield return Timing.Call(_manager.AcquireDependenciesAsync(objectsToLoad, source, _allowedTypes));

			// Drops this coroutine's own entry, so only the last running load fires the callbacks,
			// which are then cleared.
			_loadCrts.Remove(TimingScheduler.CurrentScheduler.CurrentUpdateable);

			if (_loadCrts.Count == 0)
			{
				_onLoadedCallbacks?.Invoke();
				_onLoadedCallbacks = null;
				FinishedLoading?.Invoke();
			}
		}
	}
}
