using System;
using I2.Loc;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
    /// <summary>
    /// An image that may differ by language: Images[i] is shown in Languages[i], and Asset in any
    /// other language.
    /// </summary>
    [Serializable]
    public class LocalizedImageBind
    {
        public Sprite Asset;

        public string[] Languages = new string[0];

        public Sprite[] Images = new Sprite[0];

        /// <summary>
        /// The image of the current language; null when there is neither that nor Asset.
        /// </summary>
        public Sprite Localize()
        {
            int index = Array.IndexOf(Languages, LocalizationManager.CurrentLanguage);
            if (index >= 0 && index < Images.Length && Images[index] != null)
            {
                return Images[index];
            }
            return Asset;
        }
    }
}
