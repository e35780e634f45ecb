/*
 * Customisation tag that describes a pattern: a texture, the shader property names it goes with,
 * and the tiling and extra values set through those names. It carries the same exclusivity and
 * addon-merge attributes as the other customisation tags.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "CustomizationPatternTagDef", menuName = "Defs/Tags/Customization Pattern Tag")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [MutuallyExclusiveGameTag]
    [AddonMergeGameTagsWithManager]
    public class CustomizationPatternTagDef : CustomizationTagDef
    {
        public string ShaderParamName;
        /// <summary>
        /// Stays null until a texture is assigned in the inspector.
        /// </summary>
        public Texture PatternTexture = null;
        public string TilingXName = "_tilingX";
        public string TilingYName = "_tilingY";
        public float TilingX = 1.0f;
        public float TilingY = 1.0f;
        public string AdditionalParamName = "_MaxAdd";
        /// <summary>
        /// The Range attribute limits the inspector slider to 0 to 1, and the default of 1 sits at
        /// its top.
        /// </summary>
        [Range(0.0f, 1.0f)] public float AdditionalParamValue = 1.0f;
    }
}
