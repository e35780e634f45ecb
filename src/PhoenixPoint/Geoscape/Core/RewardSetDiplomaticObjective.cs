/*
 * Reward data for a diplomatic objective: a faction definition, a localized title and description,
 * and a geoscape site as point of interest.
 */
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Core {
   public struct RewardSetDiplomaticObjective {
      
      public GeoFactionDef WithFaction;
      
      public LocalizedTextBind Title;
      
      public LocalizedTextBind Description;
      
      public GeoSite PointOfInterest;
   }
}
