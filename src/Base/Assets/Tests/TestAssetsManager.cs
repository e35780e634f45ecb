/*
 * Manual test of AssetsManager driven from the context menu. Load acquires the dependencies of
 * Defs through a Timing coroutine, Release releases them with this component as owner, and Use
 * logs each def's loaded assets. The combined commands check what Use sees when Release follows
 * Load immediately or after a wait. Update mirrors the manager's loading flag into IsLoading for
 * the inspector.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Linq;
using UnityEngine;

namespace Base.Assets.Tests
{
	public class TestAssetsManager : MonoBehaviour
	{
		public TimeComponent TimeComponent;
		public AssetsManager AssetsManager;
		[Header("Set defs and use the component context menu.")]
		public List<BaseDef> Defs;
		public bool IsLoading;
		public int WaitForFrames = 1;
		
		public Timing Timing => TimeComponent.Timing;

		[ContextMenu("Load")]
		public void Load()
		{
			Timing.Start(LoadCrt(Defs));
		}

		[ContextMenu("Use")]
		public void Use()
		{
			string s = $"Use {Time.frameCount}, {Time.time}:\n";
			foreach (var def in Defs)
			{
				var refs = AssetsManager.GetAssetReferencesFromObject(def);
				// Only references with a valid runtime key are listed, and one whose asset is not
				// loaded shows as null.
				var names = string.Join(",",refs.Where(r => r.RuntimeKeyIsValid()).Select(r => r.Asset ? r.Asset.name : "null"));
				s += $"{def}: {names}\n";
			}

			Debug.Log(s, this);
		}

		[ContextMenu("Release")]
		public void Release()
		{
			Debug.Log($"Release {Time.frameCount}, {Time.time}", this);
			AssetsManager.ReleaseDependencies(Defs, this);
		}

		[ContextMenu("Load-Release-Use")]
		public void LoadReleaseUse()
		{
			Load();
			Release();
			Use();
		}

		private IEnumerator<NextUpdate> LoadCrt(IEnumerable<BaseDef> defs)
		{
			Debug.Log($"Load started {Time.frameCount}, {Time.time}; Count {defs.Count()}", this);

			yield return Timing.Call(AssetsManager.AcquireDependenciesAsync(defs, this));

            Debug.Log($"Load finished {Time.frameCount}, {Time.time}; Count: {defs.Count()}", this);
        }

		[ContextMenu("Load-Wait-Release-Use")]
		public void LoadWaitReleaseUse()
		{
			Load();
			StartCoroutine(LoadWaitReleaseUseCrt());
		}

		private IEnumerator LoadWaitReleaseUseCrt()
		{
			int framesLeft = WaitForFrames;
			// Waits WaitForFrames frames by yielding null once per frame. With 1, Release runs one
			// frame after Load; with 0 or less, it doesn't wait.
			while (framesLeft > 0)
			{
				framesLeft--;
				yield return null;
			}
			Release();
			Use();
		}

		private void Update()
		{
			IsLoading = AssetsManager.IsLoading();
		}
	}
}
