/*
 * Faction objective kinds numbered by tens from 10 to 60; no member has 0, the default value.
 */
namespace PhoenixPoint.Geoscape.Levels.Objectives {
   public enum GeoFactionObjectiveType {
      
      GeoscapeEvent = 10,
      
      PriorityResearch = 20,
      
      ResearchRequirement = 30,
      
      GeoscapeMission = 40,
      
      ActiveSites = 50,
      
      DiplomaticObjective = 60,
   }
}
