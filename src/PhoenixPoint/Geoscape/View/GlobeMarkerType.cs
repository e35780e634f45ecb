/*
 * Globe marker kinds; None is -1, so a zeroed field reads as SiteSelection rather than None.
 */
namespace PhoenixPoint.Geoscape.View {
   public enum GlobeMarkerType {
      
      None = -1,
      
      SiteSelection,
      
      VehicleSelection,
      
      Destination,
      
      ReachableSite,
      
      UnsafeReachableSite,
      
      UnsafeSiteLink,
      
      SitePointOfInterest,
      
      SafeSiteLink,
      
      OutOfReachSiteLink,
      
      ConfirmedSiteLink,
   }
}
