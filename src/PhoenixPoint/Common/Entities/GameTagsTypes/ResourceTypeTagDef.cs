/*
 * Resource tag subtype with no data. SharedGameTagsDataDef.GetResourceType maps these tags back to
 * ResourceType values through its ResourceUnits pairs.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "ResourceTypeTagDef", menuName = "Defs/Tags/Resource Type Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class ResourceTypeTagDef : GameTagDef
    {
    }
}
