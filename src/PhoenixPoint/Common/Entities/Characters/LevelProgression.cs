/*
 * Tracks a character's experience against a LevelProgressionDef table. Level is never stored:
 * every read recomputes it from Experience. AddExperience clamps Experience at the def's cap and
 * fires a level-up callback for each level gained. SetExperienceReference starts a new tally of
 * earned experience.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Home.View;
using PhoenixPoint.Tactical;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Characters
{
    [Serializable]
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeMarked)]
    public class LevelProgression
    {
        public delegate void LevelUpHandler(int newLevel);

        [SerializeMember]
        public int Experience;

        [SerializeMember]
        public LevelProgressionDef Def;

        [SerializeMember]
        public bool HasNewLevel;

        public int ExperienceReference { get; private set; }

        public int ExperienceEarned { get; private set; }

        public bool IsMaxLevel => Level == Def.MaxLevel;

        public int Level => Def.GetLevel(Experience);

        public int CurrentLevelExperience => Def.GetXpForCurrentLevel(Experience);

        /// <summary>
        /// Cumulative XP at which the next level starts; with requirements 100, 200, 300, level 1
        /// gives 300, and max level gives the cap of 600.
        /// </summary>
        public int TotalNextLevelExperience => (Level == Def.MaxLevel) ? Def.XPCap : Def.GetTotalXpForLevel(Level + 1);

        /// <summary>
        /// The row at index Level holds the next level's requirement; at max level this is 0.
        /// </summary>
        public int ExperienceNeededForNextLevel => IsMaxLevel ? 0 : Def.LevelXPTable[Level].ExperienceRequirement;

        public bool IsValid => Def != null;

        public LevelUpHandler LevelUpCallback { get; set; }

        public LevelProgression(LevelProgressionDef def, int exp = 0)
        {
            Def = def;
            Experience = exp;
        }

        public LevelProgression Clone()
        {
            return new LevelProgression(Def, Experience);
        }

        private LevelProgression()
        {
        }

        public bool AddExperience(int experience)
        {
            // Counted even when nothing is applied because the character is already at max level.
            ExperienceEarned += experience;
            if (Level == Def.MaxLevel)
            {
                return false;
            }

            var previousLevel = Level;
            // With rows 100, 200, 300 and 250 XP, adding 400 clamps to 600, so the level goes from
            // 1 to 3 and the callback fires for 2, then 3.
            Experience = Math.Min(Experience + experience, Def.XPCap);
            var levelsGained = Level - previousLevel;
            for (var i = 1; i <= levelsGained; i++)
            {
                LevelUpCallback?.Invoke(i + previousLevel);
                HasNewLevel = true;
            }

            return levelsGained > 0;
        }

        public void SetExperienceReference()
        {
            ExperienceReference = Experience;
            ExperienceEarned = 0;
        }

        /// <summary>
        /// Adds the given level's cumulative XP on top of the current Experience through
        /// AddExperience, so the cap and the callbacks both apply.
        /// </summary>
        public void SetLevel(int level)
        {
            var experience = Def.GetTotalXpForLevel(level);
            AddExperience(experience);
        }
    }
}
