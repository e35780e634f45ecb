/*
 * Manual test of an addressable reference, driven from the component context menu, that logs the
 * frame count and time at each step. Load logs again on completion, comparing Ref.Asset with the
 * operation result, and stores the result as a GameObject.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Base.Assets.Tests
{
	public class TestAddressables : MonoBehaviour
	{
		[Header("Set reference and use the component context menu.")]
		public AssetReferenceGameObject Ref;

		[Header("Result from operation. Read only.")]
		public GameObject ResultAsset;

		[ContextMenu("Load")]
		public void Load()
		{
			Debug.Log($"Load started {Time.frameCount}, {Time.time}", this);

			Ref.LoadAssetAsync<Object>().Completed += result =>
			{
				Debug.Log($"Load finished {Time.frameCount}, {Time.time} - \"{Ref.Asset}\" VS \"{result.Result}\"; {result.Status} {result.IsDone}", this);
				ResultAsset = (GameObject) result.Result;
			};
		}

		[ContextMenu("Use")]
		public void Use()
		{
			Debug.Log($"Use {Time.frameCount}, {Time.time} - {Ref.Asset}", this);
		}

		[ContextMenu("Release")]
		public void Release()
		{
			Debug.Log($"Release {Time.frameCount}, {Time.time}", this);
			Ref.ReleaseAsset();
		}

		[ContextMenu("Load-Release-Use")]
		public void LoadReleaseUse()
		{
			// All three calls run in the same frame, so the release comes before the asynchronous
			// load can complete.
			Load();
			Release();
			Use();
		}
	}
}
