/*
 * Def asset, created from the Defs/UI menu, holding the inline images that LineGroup searches text
 * for.
 */
using Base.Defs;
using UnityEngine;

namespace UnityTools.UI.QuasaTra
{
    [CreateAssetMenu(fileName = "New_InlineImagesDef", menuName = "Defs/UI/Inline Images")]
    public class InlineImagesDef : BaseDef
    {
        public InlineImage[] InlineImages;
    }
}
