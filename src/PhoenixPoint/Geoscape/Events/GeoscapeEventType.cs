/*
 * Geoscape event kinds numbered in steps of ten, from SiteVisited = 10 to VariableChanged = 60;
 * Undefined is 0, the default.
 */
namespace PhoenixPoint.Geoscape.Events {
   public enum GeoscapeEventType {
      
      Undefined,
      
      SiteVisited = 10,
      
      ResearchCompleted = 20,
      
      HavenZoneCompleted = 30,
      
      DiplomacyChanged = 40,
      
      SDIChanged = 50,
      
      VariableChanged = 60,
   }
}
