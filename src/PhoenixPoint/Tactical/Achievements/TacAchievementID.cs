/*
 * Tactical achievement keys as const strings, copied into callers at compile time; two keys differ
 * from their constant names.
 */
namespace PhoenixPoint.Tactical.Achievements {
   public static class TacAchievementID {
      
      public const string KillEnemiesInTurn = "KillEnemiesInTurn";
      
      public const string PerfectHavenDefenese = "PerfectHavenDefenese";
      
      public const string KillAliens = "KillAliens";
      
      public const string EnemyFallDeath = "EnemyFallDeath";
      
      public const string EvacBleeding = "EvacBleeding";
      
      public const string KillFacehuggerOW = "KillFacehuggerOW";
      
      public const string KillSirenMC = "KillSirenMC";
      
      /// <summary>
      /// The key is "PriestMCEnemies", not "MCEnemies".
      /// </summary>
      public const string MCEnemies = "PriestMCEnemies";
      
      public const string UseAllAbilities = "UseAllAbilities";
      
      public const string WinGameAny = "WinGameAny";
      
      public const string WinGamePX = "WinGamePX";
      
      public const string WinGameHard = "WinGameHard";
      
      public const string WinGameVeryHard = "WinGameVeryHard";
      
      /// <summary>
      /// The key contains a plus sign: "WinGameHard+Ironman".
      /// </summary>
      public const string WinGameHardOrMoreIronman = "WinGameHard+Ironman";
      
      public const string AllEndings = "AllEndings";
   }
}
