/*
 * Holds the popup entries as a data asset, keyed by MessageId. Each entry's flags decide whether a
 * repeated popup merges into an existing one and how its value is formatted.
 */
using System;
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    [Serializable]
    public class TacActorHealthbarPopupInfo
    {
        public string MessageId;

        public Sprite Icon;

        public LocalizedTextBind LocalizationKey;

        public Color Color = Color.white;

        public string Text = "__CAN_BE_BLANK__";

        /// <summary>
        /// When set, a repeat popup with the same info and label adds its value to the one already
        /// shown.
        /// </summary>
        public bool CumulativeValue;

        /// <summary>
        /// These flags join new texts into an existing popup with the same MessageId; the
        /// IfNotFound variant skips text that is already present.
        /// </summary>
        public bool AppendValue;

        public bool AppendValueIfNotFound;

        public bool ShowPlusSign;

        /// <summary>
        /// When false, a popup whose value is 0 is dropped, while a null value is still shown.
        /// </summary>
        public bool ShowZeroValue = true;
    }

    [CreateAssetMenu(fileName = "TacActorHealthbarPopupsDef", menuName = "Defs/View/TacActorHealthbarPopupsDef")]
    public class TacActorHealthbarPopupsDef : BaseDef
    {
        public TacActorHealthbarPopupInfo[] PopupInfos;
    }
}
