/*
 * Pairs a research definition with an integer amount of progress for it.
 */
using PhoenixPoint.Geoscape.Entities.Research;

namespace PhoenixPoint.Geoscape.Core {
   public struct RewardResearchElement {
      
      public ResearchDef ReserachDef;
      
      public int Progress;
   }
}
