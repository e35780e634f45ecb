/*
 * Base customisation tag that adds localized display text to the plain game tag.
 */
using Base.Defs;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.GameTags;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    public class CustomizationTagDef : GameTagDef
    {
        public LocalizedTextBind CustomizationDisplay;
    }
}
