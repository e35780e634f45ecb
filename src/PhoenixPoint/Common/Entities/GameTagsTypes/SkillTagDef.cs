/*
 * Skill tag subtype with no data. It is the base of NightVisionSkillTagDef and the type of the
 * shared PersonalProgressionTag.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "SkillTagDef", menuName = "Defs/Tags/Skill Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class SkillTagDef : GameTagDef
    {
    }
}
