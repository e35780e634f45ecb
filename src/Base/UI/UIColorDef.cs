/*
 * Asset wrapping one color for UI components to reference.
 */
using Base.Defs;
using UnityEngine;

namespace Base.UI
{
    [CreateAssetMenu(fileName = "UIColorDef", menuName = "Defs/UI/UIColorDef")]
    public class UIColorDef : BaseDef
    {
        public Color Color;
    }
}
