/*
 * Customisation tag for voice profiles with an ExcludeDefault flag that is off by default. Unlike
 * the other tag types here, it omits DontCreateDefaultDefInstance.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Maths;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [CreateAssetMenu(fileName = "VoiceProfileTagDef", menuName = "Defs/Tags/Voice Profile Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [GameTags.MutuallyExclusiveGameTag]
    public class VoiceProfileTagDef : CustomizationTagDef
    {
        public bool ExcludeDefault = false;
    }
}
