using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace Base.Platforms
{
    /// <summary>
    /// An achievement: unlocked once every game event it listens for has been notified its target
    /// number of times.
    /// </summary>
    [CreateAssetMenu(fileName = "AchievementDef", menuName = "Defs/Platforms/Achievement")]
    public class AchievementDef : BaseDef
    {
        public List<AchievementNotifyTarget> UnlockRequirements = new List<AchievementNotifyTarget>();
    }
}
