/*
 * Tag subtype for faction functionality with no data and no exclusivity attribute. It only adds
 * its own type and its own editor menu entry.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "FactionFunctionalityTagDef", menuName = "Defs/Tags/Faction Functionality Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class FactionFunctionalityTagDef : GameTagDef
    {

    }
}
