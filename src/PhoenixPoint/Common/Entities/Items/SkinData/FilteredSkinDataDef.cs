/*
 * Picks an addon's visual prefab from a list of variants, each guarded by event filters that are
 * evaluated against the tags of a provider. The single variant whose filters all pass is chosen,
 * and the default prefab is used when none match. GetAllVariants lists every prefab that resolves,
 * and ValidateObject flags variants with missing filters.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections;
using Base.Eventus;
using Base.Core;
using System;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Entities.Addons;

namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "FilteredSkinDataDef", menuName = "Defs/Characters/FilteredSkinDataDef")]
    public class FilteredSkinDataDef : AddonSkinDataBase
    {
        public AssetReferenceGameObject DefaultPrefab;
        public VariantBind[] Variants;

        [Serializable]
        public struct VariantBind
        {
            public AssetReferenceGameObject Prefab;
            public BaseEventFilterDef[] Filters;
        }

        /// <summary>
        /// Lazily yields the default prefab first, then each variant prefab in array order,
        /// skipping any that GetPrefabAsset does not resolve.
        /// </summary>
        public override IEnumerable<GameObject> GetAllVariants()
        {
            GameObject prefab = GetPrefabAsset(DefaultPrefab);
            if (prefab)
            {
                yield return prefab;
            }

            if (Variants != null)
            {
                foreach (var v in Variants)
                {
                    prefab = GetPrefabAsset(v.Prefab);
                    if (prefab)
                    {
                        yield return prefab;
                    }
                }
            }
        }

        public override GameObject GetVisuals(IGameTagsProvider tagsProvider)
        {
            // Filters see only the provider's tags, wrapped in a simple event context.
            var context = new SimpleTagsEventContext(tagsProvider);
            GameObject result = null;
            foreach (var v in Variants)
            {
                if (v.Filters.All(f => f.ShouldPlayEvent(context)))
                {
                    // The check tests whether a prefab was already resolved. On a second resolved
                    // match it logs and stops, so the first match is kept. An earlier match whose
                    // prefab did not resolve can be replaced silently.
                    if ((bool)result)
                    {
                        Debug.LogError($"Found more than one match for visuals at {name}, for {tagsProvider}. " +
                            $"Processed tags: {tagsProvider.GameTags}", this);
                        break;
                    }

                    result = GetPrefabAsset(v.Prefab);
                }
            }

            // Falls back to DefaultPrefab when no variant produced a prefab. Null is returned,
            // with an error, only when the default also fails.
            result = result ? result : GetPrefabAsset(DefaultPrefab);

            if (result == null)
            {
                Debug.LogError($"{name} could not match prefab for {tagsProvider} and there is no default one! " +
                    $"Processed tags: {tagsProvider.GameTags}", this);
            }

            return result;
        }

        public override void ValidateObject()
        {
            base.ValidateObject();
            // Reports null filter entries in any variant; they would fail when GetVisuals
            // evaluates them.
            if (Variants != null && Variants.Any(a => a.Filters.Any(f => f == null)))
            {
                Debug.LogError($"Some of the visual variants of {this.name} has an missing filter.", this);
            }
        }
    }
}
