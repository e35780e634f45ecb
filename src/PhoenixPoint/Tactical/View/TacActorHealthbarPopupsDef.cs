using System;
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    // Token: 0x020011E8 RID: 4584
    [Serializable]
    public class TacActorHealthbarPopupInfo
    {
        // Token: 0x04006427 RID: 25639
        public string MessageId;

        // Token: 0x04006428 RID: 25640
        public Sprite Icon;

        // Token: 0x04006429 RID: 25641
        public LocalizedTextBind LocalizationKey;

        // Token: 0x0400642A RID: 25642
        public Color Color = Color.white;

        // Token: 0x0400642B RID: 25643
        public string Text = "__CAN_BE_BLANK__";

        // Token: 0x0400642C RID: 25644
        public bool CumulativeValue;

        // Token: 0x0400642D RID: 25645
        public bool AppendValue;

        // Token: 0x0400642E RID: 25646
        public bool AppendValueIfNotFound;

        // Token: 0x0400642F RID: 25647
        public bool ShowPlusSign;

        // Token: 0x04006430 RID: 25648
        public bool ShowZeroValue = true;
    }

    // Token: 0x020011E9 RID: 4585
    [CreateAssetMenu(fileName = "TacActorHealthbarPopupsDef", menuName = "Defs/View/TacActorHealthbarPopupsDef")]
    public class TacActorHealthbarPopupsDef : BaseDef
    {
        // Token: 0x04006431 RID: 25649
        public TacActorHealthbarPopupInfo[] PopupInfos;
    }
}
