using System.Collections.Generic;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Visuals of an addon: the prefabs it may show, and which of them fits an owner's tags.
	/// </summary>
	public abstract class AddonSkinDataBase : BaseDef
	{
		[Tooltip("The visuals are skinned to the rig's bones instead of hanging from the attachment point.")]
		public bool SkinsToRig;

		/// <summary>
		/// Every prefab this skin data can produce.
		/// </summary>
		public abstract IEnumerable<GameObject> GetAllVariants();

		/// <summary>
		/// The prefab that matches the provider's tags, or null.
		/// </summary>
		public abstract GameObject GetVisuals(IGameTagsProvider tagsProvider);

		/// <summary>
		/// The loaded prefab of a reference; null when the reference is unset or not loaded.
		/// </summary>
		public static GameObject GetPrefabAsset(AssetReferenceGameObject reference)
		{
			return reference?.Asset as GameObject;
		}
	}
}
