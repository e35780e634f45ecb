/*
 * Skin data for an armour body part that hands variant listing and prefab choice to its
 * HumanBodyPartVariant Data, matching against the tags of the provider passed in.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections;
using Base.Eventus;
using Base.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;

namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "ArmourBodyPartSkinDataDef", menuName = "Defs/Characters/ArmourBodyPartSkinDataDef")]
    public class ArmourBodyPartSkinDataDef : AddonSkinDataBase
    {
        public HumanBodyPartVariant Data;

        public override IEnumerable<GameObject> GetAllVariants()
        {
            return Data.GetAllVariants();
        }

        /// <summary>
        /// Returns whatever prefab Data matches for the provider's tags. When nothing matches and
        /// there is no default, it logs the processed tags and returns null.
        /// </summary>
        public override GameObject GetVisuals(IGameTagsProvider tagsProvider)
        {
            var result = Data.GetPrefab(tagsProvider);

            if (result == null)
            {
                Debug.LogError($"{name} could not match prefab for {tagsProvider} and there is no default one! " +
                    $"Processed tags: {tagsProvider.GameTags}", this);
            }

            return result;
        }

        /// <summary>
        /// Adds no checks beyond the base validation.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
        }
    }
}
