/*
 * Tag subtype for spawned actors that derives directly from GameTagDef, not the customisation
 * base. It still carries MutuallyExclusiveGameTag and AddonMergeGameTagsWithManager.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "SpawnedActorTagDef", menuName = "Defs/Tags/Spawned Actor Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class SpawnedActorTagDef : GameTagDef
    {
    }
}
