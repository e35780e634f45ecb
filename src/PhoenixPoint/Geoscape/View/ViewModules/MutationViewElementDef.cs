using Base.UI;
using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    /// <summary>
    /// How a mutation is shown; the mutation screen describes it with MutationDescription instead
    /// of the item's own description.
    /// </summary>
    [CreateAssetMenu(fileName = "MutationViewElementDef", menuName = "Defs/UI/MutationViewElementDef")]
    public class MutationViewElementDef : ViewElementDef
    {
        public LocalizedTextBind MutationDescription;
    }
}
