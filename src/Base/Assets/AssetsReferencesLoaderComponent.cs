/*
 * Unity component that wraps an AssetsReferencesLoader whose lifetime follows the GameObject.
 * Awake creates the loader and, when RootsToLoad is non-empty, starts loading those roots with the
 * component as source. OnDestroy disposes it, releasing what it loaded. The other members forward
 * to the loader, so they need Awake to have run first.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.Assets
{
	public class AssetsReferencesLoaderComponent : MonoBehaviour
	{
		public bool IsLoading => _loader.IsLoading;

		[SerializeField] private List<BaseDef> RootsToLoad = new List<BaseDef>();

		private AssetsReferencesLoader _loader;

		public void SetAllowedTypes(Type[] allowedTypes)
		{
			_loader.SetAllowedTypes(allowedTypes);
		}

		public void StartLoadingRoots(IEnumerable<object> objects, object source, Action onLoadingCompleted = null)
		{
			_loader.StartLoadingRoots(objects, source, onLoadingCompleted);
		}

		public IEnumerable<NextUpdate> LoadRoots(IEnumerable<object> objects, object source)
		{
			yield return _loader.Timing.Call(_loader.LoadRoots(objects, source));
		}

		private void Awake()
		{
			_loader = RootsToLoad.Count == 0 ?
				new AssetsReferencesLoader() :
				new AssetsReferencesLoader(RootsToLoad, this);
		}

		private void OnDestroy()
		{
			_loader?.Dispose();
		}
	}
}
