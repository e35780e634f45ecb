/*
 * Asset listing the achievement definitions that PlatformAchievements.Init turns into progress
 * data, plus presence text entries.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace Base.Platforms
{
    /// <summary>
    ///     Base setup for all achievements.
    /// </summary>
    [CreateAssetMenu(fileName = "PlatformDef", menuName = "Defs/Platforms/Platform")]
    public class PlatformComponentDef : BaseDef
    {
        public List<AchievementDef> Achievements;
        public List<PresenceTextDef> PresenceItems;
    }
}
