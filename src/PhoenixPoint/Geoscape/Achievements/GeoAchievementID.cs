/*
 * Holds the string keys of geoscape achievements as constant literals; two of the keys differ from
 * their constant names.
 */
namespace PhoenixPoint.Geoscape.Achievements {
   /// <summary>
   /// These are const fields, so their values are copied into every caller at compile time;
   /// changing a key means rebuilding each piece of code that uses it.
   /// </summary>
   public static class GeoAchievementID {
      
      public const string TradeResources = "TradeResources";
      
      public const string ScanAbilityUsed = "ScanAbilityUsed";
      
      /// <summary>
      /// The key here is "PhoenixBases", not the constant's name, so anything that looks
      /// achievements up by key must use that string.
      /// </summary>
      public const string ControlPhoenixBases = "PhoenixBases";
      
      public const string BuildAllFacilities = "BuildAllFacilities";
      
      public const string BuildSingleFacility = "BuildSingleFacility";
      
      public const string FullyBuildBase = "FullyBuildBase";
      
      public const string ManufactureAnyItem = "ManufactureAnyItem";
      
      public const string ManufactureAnyVehicle = "ManufactureAnyVehicle";
      
      public const string ManufactureAllItems = "ManufactureAllItems";
      
      public const string ScrapItems = "ScrapItems";
      
      public const string ResearchScylla = "ResearchScylla";
      
      public const string ResearchAllPhoenixProjects = "ResearchAllPhoenixProjects";
      
      public const string ResearchAllFactionProjects = "ResearchAllFactionProjects";
      
      public const string ResearchAllProjects = "ResearchAllProjects";
      
      public const string DestroyNest = "DestroyNest";
      
      public const string DestroyLair = "DestroyLair";
      
      public const string DestroyCitadel = "DestroyCitadel";
      
      public const string CaptureAllAlienTypes = "CaptureAllAlienTypes";
      
      public const string SabotageHavenZone = "SabotageHavenZone";
      
      public const string RaidHavenResources = "RaidHavenResources";
      
      public const string StealResearch = "StealResearch";
      
      public const string StealAircraft = "StealAircraft";
      
      public const string SurviveAmbush = "SurviveAmbush";
      
      public const string FullScavengingReward = "FullScavengingReward";
      
      public const string ReachFriendlyDiplomacyState = "ReachFriendlyDiplomacyState";
      
      public const string ReachPactDiplomacyState = "ReachPactDiplomacyState";
      
      public const string ReachAlliedDiplomacyState = "ReachAlliedDiplomacyState";
      
      public const string ReachAlliedWithAll = "ReachAlliedWithAll";
      
      public const string RecruitSoldier = "RecruitSoldier";
      
      public const string RecruitAllClasses = "RecruitAllClasses";
      
      /// <summary>
      /// The key is "AllClassCombo", without "Dual"; matching on the constant name rather than its
      /// value would not find it.
      /// </summary>
      public const string AllDualClassCombo = "AllClassCombo";
      
      public const string MaxSoldierStats = "MaxSoldierStats";
      
      public const string CompleteTutorial = "CompleteTutorial";
      
   }
}
