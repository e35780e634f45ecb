/*
 * Skill tag that adds a night vision value and carries MutuallyExclusiveGameTag.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "NightVisionSkillTagDef", menuName = "Defs/Tags/Night Vision - Skill Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    public class NightVisionSkillTagDef : SkillTagDef
    {
        /// <summary>
        /// The inspector slider is limited to 0 to 1, and the default of 1 sits at the top of that
        /// range.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float NightVisionValue = 1f;
    }
}
