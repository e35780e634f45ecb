/*
 * One haven trade line: the resource types offered and wanted, their quantities, and an integer
 * resource stock.
 */
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Entities.Sites {
   public struct HavenTradingEntry {
      
      public ResourceType HavenOffers;
      
      public ResourceType HavenWants;
      
      public int OfferQuantity;
      
      public int WantsQuantity;
      
      public int ResourceStock;
   }
}
