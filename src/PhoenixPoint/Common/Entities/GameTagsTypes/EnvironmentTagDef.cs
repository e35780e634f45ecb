/*
 * Environment tag subtype with no data. It only contributes a distinct type and its own Tags menu
 * entry for creating assets.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "EnvironmentTagDef", menuName = "Defs/Tags/Environment Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class EnvironmentTagDef : GameTagDef
    {
    }
}
