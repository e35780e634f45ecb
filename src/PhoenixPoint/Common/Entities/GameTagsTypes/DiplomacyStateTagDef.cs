/*
 * Tag subtype for diplomacy states with no data. It only adds its own type and editor menu entry,
 * so these tags can be told apart by class.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "DiplomacyStateTagDef", menuName = "Defs/Tags/Diplomacy State Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class DiplomacyStateTagDef : GameTagDef
    {
    }
}
