using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research
{
    /// <summary>
    /// How a research is shown.
    /// </summary>
    [CreateAssetMenu(fileName = "ResearchViewElementDef", menuName = "Defs/UI/ResearchViewElementDef")]
    public class ResearchViewElementDef : ViewElementDef
    {
    }
}
