using Base.UI;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research
{
    /// <summary>
    /// How a research is shown: its icon, what it brings, and the text shown once it is complete.
    /// </summary>
    [CreateAssetMenu(fileName = "ResearchViewElementDef", menuName = "Defs/UI/ResearchViewElementDef")]
    public class ResearchViewElementDef : ViewElementDef
    {
        public LocalizedImageBind ResearchIconHACK = new LocalizedImageBind();

        public LocalizedTextBind BenefitsText = new LocalizedTextBind();

        public LocalizedTextBind CompleteText = new LocalizedTextBind();

        /// <summary>
        /// A completed research shows CompleteText, any other its description.
        /// </summary>
        public LocalizedTextBind GetTextByState(ResearchElement research)
        {
            return research.IsCompleted ? CompleteText : Description;
        }
    }
}
