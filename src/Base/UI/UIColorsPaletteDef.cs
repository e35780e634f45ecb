/*
 * Asset that gathers UIColorDef references into one list so every color can be viewed together in
 * the editor.
 */
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace Base.UI
{
    [CreateAssetMenu(fileName = "UIColorsPaletteDef", menuName = "Defs/UI/UIColorsPaletteDef")]
    public class UIColorsPaletteDef : BaseDef
    {
        [Header("only used to see all the colors in the game in one place")]
        public List<UIColorDef> Colors = new List<UIColorDef>();
    }
}
