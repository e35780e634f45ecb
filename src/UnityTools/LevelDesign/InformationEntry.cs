/*
 * Draws a collapsible editor row labelled ShortName; while IsViewExpanded is set, each Data entry
 * draws itself in list order.
 */
using System.Collections.Generic;
using SETUtil;
using SETUtil.Common.Extend;

namespace UnityTools.LevelDesign
{
    public class InformationEntry
    {
        public string ShortName;
        public object DisplayValue;

        public List<InformationEntryData> Data = new List<InformationEntryData>();
        public bool IsViewExpanded;

        public void Draw()
        {
            // The toggle result is stored back so the expanded state carries into the next Draw;
            // the value suffix depends on DisplayValue being non-null.
            IsViewExpanded = EditorUtil.ExpandButton(IsViewExpanded, ShortName + $" ({DisplayValue})".ShowIf(DisplayValue != null));
            if (!this.IsViewExpanded)
            {
                return;
            }
            foreach (var data in Data)
            {
                data.Draw();
            }
        }
    }
}
