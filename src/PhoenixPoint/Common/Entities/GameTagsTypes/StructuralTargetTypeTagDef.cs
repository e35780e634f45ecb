/*
 * Tag subtype for structural target types with no data. The shared ResourceCrateTag and
 * KeyStructureTag both use this type.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "StructuralTargetTypeTagDef", menuName = "Defs/Tags/Structural Target Type")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class StructuralTargetTypeTagDef : GameTagDef
    {
    }
}
