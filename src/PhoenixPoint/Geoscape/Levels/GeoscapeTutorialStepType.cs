/*
 * Tutorial step identifiers in three numbered bands: main steps from Geoscape = 1, extra steps
 * from SDI = 100, and H_ steps from H_FacilityRepairing = 1001; no member is 0.
 */
namespace PhoenixPoint.Geoscape.Levels {
   public enum GeoscapeTutorialStepType {
      
      Geoscape = 1,
      
      ManticoreNavigation,
      
      Exploration,
      
      MissionRewardsFatigue,
      
      Equipment,
      
      Training,
      
      PhoenixBase,
      
      Research,
      
      Manufacturing,
      
      AreaScan,
      
      /// <summary>
      /// The jump to 13 leaves 11 and 12 unused: AreaScan is 10, and Personnel becomes 14.
      /// </summary>
      Mist = 13,
      
      Personnel,
      
      TutorialCompleted,
      
      SDI = 100,
      
      AlienCapture,
      
      Mutations,
      
      Recruitment,
      
      Paralysis,
      
      H_FacilityRepairing = 1001,
      
      H_ResearchStarted,
      
      H_ManufactureDone,
      
      H_ScanStarted,
   }
}
