/*
 * Kinds of object the inspector navigator can record, with None as the default zero.
 */
using System;
namespace Dalvinix.InspectorNavigator
{
	[Serializable]
	public enum ObjectType
	{
		None,
		Asset,
		Instance,
		Folder,
		Scene,
		ProjectSettings,
		TextAssets,
		InspectorBreadcrumbs,
		AssetStoreAssetInspector
	}
}
