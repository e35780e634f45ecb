using Base.Defs;
using UnityEngine;

namespace UnityTools.UI.QuasaTra
{
    /// <summary>
    /// Shared quasatra settings. LineGroup reads InlineImagesDef, RaycastTarget and
    /// ImageMaterial when it places inline images.
    /// </summary>
    [CreateAssetMenu(fileName = "New_SnapTextPropertiesDef", menuName = "Defs/UI/QuasaTra Properties")]
    public class SnapTextPropertiesDef : BaseDef
    {
        public Font Font;
        public int FontSize = 14;
        public Color TextColor = Color.white;
        public Color HyperlinkColor = Color.blue;
        public int LineSpacing = 0;
        public TextAnchor TextAnchor;
        public FontStyle FontStyle;
        public bool RaycastTarget = true;
        public Sprite HyperlinkSprite;
        public Material TextMaterial;
        public Material ImageMaterial;
        public InlineImagesDef InlineImagesDef;
    }
}
