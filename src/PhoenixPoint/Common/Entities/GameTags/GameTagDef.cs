/*
 * Defines the plain game tag asset, a def with no data of its own that the specialised tag types
 * extend.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTags
{
    [DontCreateDefaultDefInstance, DontExpandInInspector]
    [CreateAssetMenu(fileName = "GameTagDef", menuName = "Defs/Tags/Game Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class GameTagDef : BaseDef
    {
    }
}
