/*
 * Primary, secondary and warning colors that UIColorController falls back to.
 */
using Base.Defs;
using UnityEngine;

namespace Base.UI
{
    public class UIColorsDef : BaseDef
    {
        public Color PrimaryUIColor;
        public Color SecondaryUIColor;
        public Color WarningUIColor;
    }
}
