/*
 * Unity asset mapping key names to their press/positive icon, release/negative icon and localized
 * label.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace Base.Input
{
    [CreateAssetMenu(fileName = "InputDisplayDef", menuName = "Defs/Input/InputDisplayDef")]
    public class InputDisplayDef : BaseDef
    {
        [Serializable]
        public struct InputKeyDisplay
        {
            public string KeyName;

            [Tooltip("pressing of button or positive direction of axis")]
            public Sprite KeyIcon;

            [Tooltip("releasing of button or negative direction of axis")]
            public Sprite NegativeKeyIcon;
            
            public LocalizedTextBind DisplayString;
        }

        public InputKeyDisplay[] KeyDisplays;

        /// <summary>
        /// Matches KeyName exactly and case-sensitively. With no match it returns a default
        /// InputKeyDisplay.
        /// </summary>
        public InputKeyDisplay GetDisplay(string name)
        {
            return KeyDisplays.Where(a => a.KeyName == name).FirstOrDefault();
        }
    }
}
