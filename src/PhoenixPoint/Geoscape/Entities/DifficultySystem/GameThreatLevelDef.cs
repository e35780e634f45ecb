/*
 * Holds per-threat-level tuning read by the dynamic difficulty system: the expected battle
 * outcome, deployment bases and caps, and post-battle modifiers. Deployment values scale by 1 plus
 * the difficulty rating, and the expected outcome moves from ExpectedOutcome toward 1 as the
 * rating rises toward 1.
 */
namespace PhoenixPoint.Geoscape.Entities.DifficultySystem
{
    using Base.Defs;
    using Base.Serialization.General;
    using PhoenixPoint.Common.Core;
    using UnityEngine;

    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "GameThreatLevelDef", menuName = "Defs/Levels/Difficulty/Threat Level")]
    public class GameThreatLevelDef : BaseDef
    {
        public float ExpectedOutcome;
        public float BaseDeploymentPoints;
        public float MaximumDeploymentPoints;
        public float InitialMinimumDeploymentModifier;

        public float ExperienceAfterBattleMod;

        /// <summary>
        /// Start at 1, a neutral multiplier.
        /// </summary>
        public float HavenDefenseWonFactionDiplomacyMod = 1f;
        public float HavenDefenseWonLeaderDiplomacyMod = 1f;
        public float HavenDefenseWonResourceMod = 1f;

        /// <summary>
        /// Example: 20 base points at rating 0.5 give 20 * 1.5 = 30.
        /// </summary>
        public float GetInitialCurrentDeploymentPoint(GameDifficultyLevelDef gameDifficulty)
        {
            // 1 represents 100%
            return BaseDeploymentPoints * (1 + gameDifficulty.DifficultyRating);
        }

        public float GetMaxDeploymentPoint(GameDifficultyLevelDef gameDifficulty)
        {
            return MaximumDeploymentPoints * (1 + gameDifficulty.DifficultyRating);
        }

        /// <summary>
        /// Example: ExpectedOutcome 0.6 at rating 0.5 gives 0.4 * 0.5 + 0.6 = 0.8; rating 0 returns
        /// ExpectedOutcome unchanged.
        /// </summary>
        public float GetExpectedOutcome(GameDifficultyLevelDef gameDifficulty)
        {
            return (1 - ExpectedOutcome) * gameDifficulty.DifficultyRating + ExpectedOutcome;
        }
    }
}
