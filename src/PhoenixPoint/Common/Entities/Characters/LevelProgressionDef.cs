/*
 * Holds the experience table for character levels and the level arithmetic over it. Row i is what
 * must be earned to go from level i to i+1. Level 0 therefore starts at 0 XP, and MaxLevel equals
 * the row count. Each method walks the rows, subtracting or summing their requirements.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Characters
{
    [CreateAssetMenu(fileName = "CharacterProgressionDef", menuName = "Defs/Entities/CharacterProgressionDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class LevelProgressionDef : BaseDef
    {
        [Serializable]
        public struct LevelData
        {
            public int ExperienceRequirement;
            public int FactionDeploymentCost;
            public int FactionExtraStats;
        }

        public int SkillpointsPerLevel = 20;

        public int SecondSpecializationLevel = 4;

        public int SecondSpecializationSpCost = 20;

        [Tooltip("How much XP has to be earned to reach for next level.")]
        public LevelData[] LevelXPTable;

        public int InitialSkillpoints;

        public int MaxLevel => LevelXPTable.Length;

        /// <summary>
        /// Sum of every row, for example 600 for requirements 100, 200, 300.
        /// </summary>
        public int XPCap => LevelXPTable.Sum(l => l.ExperienceRequirement);

        /// <summary>
        /// Level numbers here are 1-based, so level 1 reads row 0.
        /// </summary>
        public LevelData GetLevelData(int level)
        {
            return LevelXPTable[level - 1];
        }

        /// <summary>
        /// Counts fully paid rows: with 100, 200, 300, 99 XP is level 0, 100 XP is level 1, and 250
        /// XP is still level 1.
        /// </summary>
        public int GetLevel(int exp)
        {
            for (var i = 0; i < MaxLevel; i++)
            {
                exp -= LevelXPTable[i].ExperienceRequirement;
                if (exp < 0)
                {
                    return i;
                }
            }
            return MaxLevel;
        }

        /// <summary>
        /// Negative levels give 0, and levels past the table are clamped, so level 5 gives the full
        /// 600.
        /// </summary>
        public int GetTotalXpForLevel(int level)
        {
            if (level < 0) return 0;
            var exp = 0;
            level = Math.Min(level, LevelXPTable.Length);
            for (var i = 0; i < level; i++)
            {
                exp += LevelXPTable[i].ExperienceRequirement;
            }
            return exp;
        }

        public int GetXpForLevel(int level)
        {
            return LevelXPTable[level - 1].ExperienceRequirement;
        }

        /// <summary>
        /// Remainder earned into the current level: 250 XP gives 150, and at or past the cap the
        /// result is 0.
        /// </summary>
        public int GetXpForCurrentLevel(int exp)
        {
            for (var i = 0; i < MaxLevel; i++)
            {
                exp -= LevelXPTable[i].ExperienceRequirement;
                if (exp < 0) return exp + LevelXPTable[i].ExperienceRequirement;
            }
            return 0;
        }

        /// <summary>
        /// Scans from the top and returns the highest level whose deployment cost is strictly below
        /// the input, or 1; with costs 10, 20, 30, an input of 25 gives 2 and 5 gives 1.
        /// </summary>
        public int GetLevelForDeployment(int deployment)
        {
            for (var i = MaxLevel; i > 0; i--)
            {
                if (deployment > LevelXPTable[i - 1].FactionDeploymentCost)
                {
                    return i;
                }
            }
            return 1;
        }
    }
}
